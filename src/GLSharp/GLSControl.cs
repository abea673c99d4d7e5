/*
 * A WinForms control that creates an OpenGL context once its window handle exists, then passes
 * paints, resizes, mouse input and key presses to the one scene it holds. GLSContext turns the
 * control's pixel-format settings into an OpenTK GraphicsMode and builds window info for X11 on
 * Unix or for Win32 otherwise. It also keeps a GDI device context on the same window. When a scene
 * is replaced or the control is disposed, the context is made current before the old scene's
 * Detach runs, and the context is destroyed only after the scene is gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Platform;

namespace GLSharp
{
	public enum PfdPixelType { PFD_TYPE_RGBA }

	public enum PFAAccelerationType { PFA_ACCLERATION_FULL }

	/// <summary>
	/// The pixel format the control asks for when its context is made.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class PixelFormatDescriptor
	{
		public byte AccumBits { get; set; }
		public byte AlphaBits { get; set; }
		public byte AuxBuffers { get; set; }
		/// <summary>
		/// At most 24 of these bits reach the mode, because GLSContext splits min(ColorBits, 24)
		/// evenly over red, green and blue.
		/// </summary>
		public byte ColorBits { get; set; } = 32;
		public byte DepthBits { get; set; } = 16;
		public byte StencilBits { get; set; }
		public bool DoubleBuffer { get; set; } = true;
		public PfdPixelType PixelType { get; set; }
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class PixelFormatAttribute
	{
		public PFAAccelerationType Acceleration { get; set; }
		/// <summary>
		/// Samples is used only when SampleBuffers is above zero; otherwise the mode asks for no
		/// multisampling.
		/// </summary>
		public int SampleBuffers { get; set; }
		public int Samples { get; set; }
	}

	/// <summary>
	/// A control that owns an OpenGL context on its own window and renders one scene.
	/// </summary>
	public class GLSControl : UserControl
	{
		GLSContext context;
		Scene scene;

		public GLSControl()
		{
			// GL paints every pixel: no background erase, no GDI double buffer.
			SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
		}

		/// <summary>
		/// Content serialization lets the designer save the nested settings, because the property
		/// itself has no setter.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PixelFormatDescriptor PixelFormat { get; } = new PixelFormatDescriptor();

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PixelFormatAttribute PixelFormatAttribute { get; } = new PixelFormatAttribute();

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GLSContext Context
		{
			get { return context; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Scene RenderingScene
		{
			get { return scene; }
			set
			{
				// No scene paints while one is removed or set (a scene may show a dialog then).
				Scene old = scene;
				scene = null;
				if (old != null)
				{
					// Making the context current first sends any GL calls that Detach makes to
					// this control's context.
					context.MakeCurrent();
					old.Detach();
				}
				if (value != null)
				{
					value.Attach(this, context);
				}
				scene = value;
				// Queues a paint so the new scene, or an empty control, is shown.
				Invalidate();
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// The context needs a real window handle, so it is made here rather than in the
			// constructor.
			context = new GLSContext(this);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (scene != null)
			{
				scene.RenderFrame();
			}
		}

		/// <summary>
		/// Left empty so that WinForms never paints a background over the GL image.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnClientSizeChanged(EventArgs e)
		{
			base.OnClientSizeChanged(e);
			if (scene != null)
			{
				// Any GL calls the scene makes for the new size then go to this control's context.
				context.MakeCurrent();
				scene.OnClientSizeChanged();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Taking focus on a click lets later key presses reach OnKeyDown.
			Focus();
			if (scene != null) scene.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (scene != null) scene.OnMouseMove(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (scene != null) scene.OnMouseWheel(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (scene != null) scene.OnMouseDoubleClick(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (scene != null) scene.OnKeyDown(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && context != null)
			{
				// Setting the scene to null detaches it with the context current, before that
				// context is destroyed.
				RenderingScene = null;
				context.Dispose();
				context = null;
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// The OpenGL context of a GLSControl, and a device context of its window for the glyph code.
	/// </summary>
	public class GLSContext : IDisposable
	{
		GraphicsContext context;
		IWindowInfo window;
		Graphics graphics;
		IntPtr hdc;
		HashSet<string> extensions;

		internal GLSContext(GLSControl control)
		{
			PixelFormatDescriptor pf = control.PixelFormat;
			PixelFormatAttribute pa = control.PixelFormatAttribute;
			// For example, ColorBits 32 is capped at 24, giving 8 bits per channel; ColorBits 16
			// gives 5 bits each. Alpha is set separately.
			int rgb = Math.Min((int)pf.ColorBits, 24) / 3;
			GraphicsMode mode = new GraphicsMode(new ColorFormat(rgb, rgb, rgb, pf.AlphaBits),
				pf.DepthBits, pf.StencilBits,
				pa.SampleBuffers > 0 ? pa.Samples : 0,
				new ColorFormat(pf.AccumBits),
				pf.DoubleBuffer ? 2 : 1);

			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// On Unix the X11 display, screen number and root window are read by reflection
				// from WinForms' non-public X11 driver, because the control exposes only its
				// window handle.
				Type xplat = Type.GetType("System.Windows.Forms.XplatUIX11, System.Windows.Forms");
				Func<string, object> field = name =>
					xplat.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
				window = Utilities.CreateX11WindowInfo((IntPtr)field("DisplayHandle"), (int)field("ScreenNo"),
					control.Handle, (IntPtr)field("RootWindow"), IntPtr.Zero);
			}
			else
			{
				window = Utilities.CreateWindowsWindowInfo(control.Handle);
			}
			context = new GraphicsContext(mode, window);
			context.MakeCurrent(window);
			// Loads the GL entry points while this context is current.
			context.LoadAll();

			graphics = Graphics.FromHwnd(control.Handle);
			// The device context stays acquired until Dispose releases it, so HDC stays valid for
			// the whole life of the context.
			hdc = graphics.GetHdc();
		}

		public IntPtr HDC
		{
			get { return hdc; }
		}

		public void MakeCurrent()
		{
			// Checks only whether this context is current, and skips a platform switch that isn't
			// needed.
			if (!context.IsCurrent)
			{
				context.MakeCurrent(window);
			}
		}

		public void SwapBuffers()
		{
			context.SwapBuffers();
		}

		public int SwapInterval
		{
			get { return context.SwapInterval; }
			set { context.SwapInterval = value; }
		}

		/// <summary>
		/// Whether the platform lets the swap interval be set: set it, read it back, restore it.
		/// </summary>
		public bool SwapControlSupported
		{
			get
			{
				int old = SwapInterval;
				// For example, an interval of 1 tries 0. If the value still reads back as 1, the
				// platform ignored the change and the property returns false. The old value is
				// restored either way.
				SwapInterval = old > 0 ? 0 : 1;
				bool supported = SwapInterval != old;
				SwapInterval = old;
				return supported;
			}
		}

		public bool SupportsExtension(string name)
		{
			if (extensions == null)
			{
				MakeCurrent();
				// Reading the string needs a current context. The list is read once and cached, so
				// later calls only look it up.
				extensions = new HashSet<string>(GL.GetString(StringName.Extensions).Split(' '));
			}
			return extensions.Contains(name);
		}

		public void Dispose()
		{
			if (graphics != null)
			{
				// The device context is handed back before its Graphics is disposed.
				graphics.ReleaseHdc(hdc);
				graphics.Dispose();
				graphics = null;
			}
			context.Dispose();
		}
	}
}
