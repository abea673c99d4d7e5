/*
 * Declares GLU's quadric and tessellator entry points for P/Invoke and builds small shape classes
 * on them: each shape stores its own sizes and draws through the handle of a shared QuadricObject,
 * so that object's draw style and normals apply to every shape built on it. DisplayList gets its
 * GL list id on first recording and frees it on Dispose. The file also reads the context's version
 * number, copies a framebuffer region into a bitmap, and defines a GL error exception and an empty
 * rendering-parameters type. Every GL and GLU call here acts on whichever context is current, so
 * the caller must make its own context current first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
	/// <summary>
	/// GLU's functions; Mono maps glu32.dll to libGLU.so.1 (GLSharp.dll.config).
	/// </summary>
	static class Glu
	{
		/// <summary>
		/// Every import below names this one library, so changing it here moves all of them
		/// together.
		/// </summary>
		const string Lib = "glu32.dll";

		[DllImport(Lib)] public static extern IntPtr gluNewQuadric();
		[DllImport(Lib)] public static extern void gluDeleteQuadric(IntPtr quad);
		[DllImport(Lib)] public static extern void gluQuadricDrawStyle(IntPtr quad, int draw);
		[DllImport(Lib)] public static extern void gluQuadricNormals(IntPtr quad, int normal);
		[DllImport(Lib)] public static extern void gluSphere(IntPtr quad, double radius, int slices, int stacks);
		[DllImport(Lib)] public static extern void gluCylinder(IntPtr quad, double bas, double top, double height, int slices, int stacks);
		[DllImport(Lib)] public static extern void gluDisk(IntPtr quad, double inner, double outer, int slices, int loops);
		[DllImport(Lib)] public static extern void gluPartialDisk(IntPtr quad, double inner, double outer, int slices, int loops, double start, double sweep);

		[DllImport(Lib)] public static extern IntPtr gluNewTess();
		[DllImport(Lib)] public static extern void gluDeleteTess(IntPtr tess);
		[DllImport(Lib)] public static extern void gluTessProperty(IntPtr tess, int which, double data);
		[DllImport(Lib)] public static extern void gluTessNormal(IntPtr tess, double x, double y, double z);
		/// <summary>
		/// The delegate is marshalled as a function pointer, so the caller must keep it referenced
		/// for as long as the tessellator may call it, or the garbage collector can collect it.
		/// </summary>
		[DllImport(Lib)] public static extern void gluTessCallback(IntPtr tess, int which, Delegate callback);
		[DllImport(Lib)] public static extern void gluTessBeginPolygon(IntPtr tess, IntPtr data);
		[DllImport(Lib)] public static extern void gluTessBeginContour(IntPtr tess);
		/// <summary>
		/// location points at the vertex's three doubles (x, y, z); data is the pointer the
		/// tessellator hands back to the vertex callback.
		/// </summary>
		[DllImport(Lib)] public static extern void gluTessVertex(IntPtr tess, IntPtr location, IntPtr data);
		[DllImport(Lib)] public static extern void gluTessEndContour(IntPtr tess);
		[DllImport(Lib)] public static extern void gluTessEndPolygon(IntPtr tess);
	}

	/// <summary>
	/// A GL display list.
	/// </summary>
	public class DisplayList : IDisposable
	{
		/// <summary>
		/// Zero means no list has been made yet, because GL never returns zero as a list name.
		/// </summary>
		int id;

		/// <param name="name">what the list holds, for the reader of the calling code</param>
		public DisplayList(string name)
		{
		}

		public void NewList(ListMode mode)
		{
			// The id is created only on the first recording, so a later NewList records into the
			// same list again and replaces its contents.
			if (id == 0)
			{
				id = GL.GenLists(1);
			}
			GL.NewList(id, mode);
		}

		public void EndList()
		{
			GL.EndList();
		}

		public void CallList()
		{
			// Before any NewList the id is zero, which names no list, so the call draws nothing.
			GL.CallList(id);
		}

		public void Dispose()
		{
			if (id != 0)
			{
				GL.DeleteLists(id, 1);
				// Resetting to zero makes a second Dispose do nothing and lets a later NewList
				// create a fresh list.
				id = 0;
			}
		}
	}

	/// <summary>
	/// These values are passed unchanged to GLU as ints, so they must equal GLU's own constants for
	/// these settings.
	/// </summary>
	public enum QuadricDrawStyle { Fill = 100012 }

	public enum QuadricNormal { Smooth = 100000 }

	/// <summary>
	/// A GLU quadric object, which the quadric shapes draw with.
	/// </summary>
	public class QuadricObject
	{
		/// <summary>
		/// The GLU object is created as this object is constructed, so the GLU library must already
		/// be loadable at that point.
		/// </summary>
		internal IntPtr handle = Glu.gluNewQuadric();

		public QuadricDrawStyle DrawStyle
		{
			set { Glu.gluQuadricDrawStyle(handle, (int)value); }
		}

		public QuadricNormal Normal
		{
			set { Glu.gluQuadricNormals(handle, (int)value); }
		}

		public void Delete()
		{
			Glu.gluDeleteQuadric(handle);
			// Zeroing marks the quadric as deleted; shapes built on it still hold this object and
			// read the handle each time they draw.
			handle = IntPtr.Zero;
		}
	}

	public class Sphere
	{
		QuadricObject quadric;
		double radius;
		int slices, stacks;

		public Sphere(QuadricObject quadric, double radius, int slices, int stacks)
		{
			this.quadric = quadric;
			this.radius = radius;
			this.slices = slices;
			this.stacks = stacks;
		}

		public void Draw()
		{
			Glu.gluSphere(quadric.handle, radius, slices, stacks);
		}
	}

	/// <summary>
	/// Drawn along +z from 0 to height, with the radius changing from baseRadius to topRadius; a
	/// topRadius of 0 gives a cone.
	/// </summary>
	public class Cylinder
	{
		QuadricObject quadric;
		double baseRadius, topRadius, height;
		int slices, stacks;

		public Cylinder(QuadricObject quadric, double baseRadius, double topRadius, double height, int slices, int stacks)
		{
			this.quadric = quadric;
			this.baseRadius = baseRadius;
			this.topRadius = topRadius;
			this.height = height;
			this.slices = slices;
			this.stacks = stacks;
		}

		public void Draw()
		{
			Glu.gluCylinder(quadric.handle, baseRadius, topRadius, height, slices, stacks);
		}
	}

	/// <summary>
	/// Drawn in the z = 0 plane between the inner and outer radii; an inner radius of 0 gives a
	/// full disc.
	/// </summary>
	public class Disc
	{
		QuadricObject quadric;
		double inner, outer;
		int slices, loops;

		public Disc(QuadricObject quadric, double inner, double outer, int slices, int loops)
		{
			this.quadric = quadric;
			this.inner = inner;
			this.outer = outer;
			this.slices = slices;
			this.loops = loops;
		}

		public void Draw()
		{
			Glu.gluDisk(quadric.handle, inner, outer, slices, loops);
		}
	}

	public class PartialDisc
	{
		QuadricObject quadric;
		double inner, outer, start, sweep;
		int slices, loops;

		/// <param name="start">start angle, degrees</param>
		/// <param name="sweep">sweep angle, degrees</param>
		public PartialDisc(QuadricObject quadric, double inner, double outer, double start, double sweep, int slices, int loops)
		{
			this.quadric = quadric;
			this.inner = inner;
			this.outer = outer;
			this.start = start;
			this.sweep = sweep;
			this.slices = slices;
			this.loops = loops;
		}

		public void Draw()
		{
			// The constructor takes start and sweep before slices and loops, while GLU takes them
			// after, so the order changes here.
			Glu.gluPartialDisk(quadric.handle, inner, outer, slices, loops, start, sweep);
		}
	}

	public class GLException : Exception
	{
		public ErrorCode ErrorCode { get; private set; }

		/// <summary>
		/// The message carries the enum name, for example "OpenGL error: InvalidOperation".
		/// </summary>
		public GLException(ErrorCode errorCode)
			: base("OpenGL error: " + errorCode)
		{
			ErrorCode = errorCode;
		}
	}

	/// <summary>
	/// Facts of the current context.
	/// </summary>
	public static class glp
	{
		public static string GLVersionString
		{
			get { return GL.GetString(StringName.Version); }
		}

		/// <summary>
		/// The version number at the start of GL_VERSION, in four parts.
		/// </summary>
		public static Version GLVersion
		{
			get
			{
				Match m = Regex.Match(GLVersionString, @"^(\d+)\.(\d+)(?:\.(\d+))?");
				return new Version(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value),
					m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0, 0);
			}
		}
	}

	public static class Capture
	{
		/// <summary>
		/// Reads a buffer of the current context into a bitmap; flip puts its rows top-down.
		/// </summary>
		public static Bitmap CaptureBufferAsBitmapRGBA(ReadBufferMode mode, int x, int y, int width, int height, bool flip)
		{
			Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height),
				ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			GL.ReadBuffer(mode);
			// With four bytes per pixel every row is a multiple of 4 bytes long, which matches the
			// bitmap's stride, so rows land without padding.
			GL.PixelStore(PixelStoreParameter.PackAlignment, 4);
			// Bgra bytes match GDI+'s in-memory order for Format32bppArgb, so no channels need
			// swapping. GL returns the bottom row first, so without flip the image comes out
			// upside down.
			GL.ReadPixels(x, y, width, height, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
			bitmap.UnlockBits(data);
			if (flip)
			{
				bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
			}
			return bitmap;
		}
	}

	/// <summary>
	/// What a model is drawn with.
	/// </summary>
	public interface IRenderingParams
	{
	}

	public class EmptyRenderingParams : IRenderingParams
	{
	}
}
