using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;

namespace GLSharp
{
	/// <summary>
	/// One closed outline of a polygon.
	/// </summary>
	public class Contour
	{
		public List<double[]> vertexes = new List<double[]>();
	}

	/// <summary>
	/// GLU's winding rules: which regions of overlapping contours are filled.
	/// </summary>
	public enum TessWinding
	{
		TessWindingOdd = 100130,
		TessWindingNonzero = 100131,
	}

	/// <summary>
	/// Cuts polygons into triangles with GLU's tessellator.
	/// </summary>
	public static class Tessellator
	{
		const int GLU_TESS_BEGIN = 100100, GLU_TESS_VERTEX = 100101, GLU_TESS_END = 100102,
			GLU_TESS_EDGE_FLAG = 100104, GLU_TESS_COMBINE = 100105, GLU_TESS_WINDING_RULE = 100140;

		delegate void BeginCallback(int type);
		delegate void VertexCallback(IntPtr data);
		delegate void EndCallback();
		delegate void EdgeFlagCallback(byte flag);
		delegate void CombineCallback(IntPtr coords, IntPtr data, IntPtr weight, out IntPtr outData);

		/// <summary>
		/// Adds the triangles that fill the contours to mesh (a new one where it is null), with
		/// material and normal; returns the mesh.
		/// </summary>
		public static Mesh Tessellate(Contour[] contours, TessWinding winding, float[] normal, Material material, Mesh mesh)
		{
			if (mesh == null)
			{
				mesh = new Mesh();
			}
			int materialIndex = mesh.Materials.IndexOf(material);
			if (materialIndex < 0)
			{
				materialIndex = mesh.Materials.Count;
				mesh.Materials.Add(material);
			}

			// GLU keeps the vertex pointers until the polygon ends: they stay pinned till then.
			double[] coords = contours.SelectMany(c => c.vertexes).SelectMany(v => new[] { v[0], v[1], v[2] }).ToArray();
			int first = mesh.Vertexes.Count;
			List<int> triangle = new List<int>();
			BeginCallback begin = type => { };
			EndCallback end = () => { };
			// With an edge-flag callback GLU gives triangles only.
			EdgeFlagCallback edgeFlag = flag => { };
			VertexCallback vertex = data =>
			{
				triangle.Add(data.ToInt32());
				if (triangle.Count == 3)
				{
					Primitive p = new Primitive();
					p.material = materialIndex;
					p.vertexIndex = triangle.ToArray();
					p.normal = (float[])normal.Clone();
					mesh.Primitives.Add(p);
					triangle.Clear();
				}
			};
			CombineCallback combine = (IntPtr c, IntPtr data, IntPtr weight, out IntPtr outData) =>
			{
				double[] xyz = new double[3];
				Marshal.Copy(c, xyz, 0, 3);
				outData = (IntPtr)mesh.Vertexes.Count;
				mesh.Vertexes.Add(new float[] { (float)xyz[0], (float)xyz[1], (float)xyz[2] });
			};
			for (int i = 0; i < coords.Length; i += 3)
			{
				mesh.Vertexes.Add(new float[] { (float)coords[i], (float)coords[i + 1], (float)coords[i + 2] });
			}

			GCHandle pin = GCHandle.Alloc(coords, GCHandleType.Pinned);
			IntPtr tess = Glu.gluNewTess();
			try
			{
				Glu.gluTessCallback(tess, GLU_TESS_BEGIN, begin);
				Glu.gluTessCallback(tess, GLU_TESS_VERTEX, vertex);
				Glu.gluTessCallback(tess, GLU_TESS_END, end);
				Glu.gluTessCallback(tess, GLU_TESS_EDGE_FLAG, edgeFlag);
				Glu.gluTessCallback(tess, GLU_TESS_COMBINE, combine);
				Glu.gluTessProperty(tess, GLU_TESS_WINDING_RULE, (double)winding);
				Glu.gluTessNormal(tess, normal[0], normal[1], normal[2]);
				Glu.gluTessBeginPolygon(tess, IntPtr.Zero);
				int index = 0;
				foreach (Contour contour in contours)
				{
					Glu.gluTessBeginContour(tess);
					foreach (double[] v in contour.vertexes)
					{
						Glu.gluTessVertex(tess, pin.AddrOfPinnedObject() + index * 3 * sizeof(double), (IntPtr)(first + index));
						++index;
					}
					Glu.gluTessEndContour(tess);
				}
				Glu.gluTessEndPolygon(tess);
			}
			finally
			{
				Glu.gluDeleteTess(tess);
				pin.Free();
				GC.KeepAlive(begin);
				GC.KeepAlive(vertex);
				GC.KeepAlive(end);
				GC.KeepAlive(edgeFlag);
				GC.KeepAlive(combine);
			}
			return mesh;
		}
	}

	/// <summary>
	/// Win32's GLYPHMETRICSFLOAT: a glyph's black box, its origin and its advance.
	/// </summary>
	public struct GlyphMetricsFloat
	{
		public float gmfBlackBoxX;
		public float gmfBlackBoxY;
		public PointF gmfptGlyphOrigin;
		public float gmfCellIncX;
		public float gmfCellIncY;
	}

	/// <summary>
	/// Makes a closed, extruded mesh of a glyph's outline.
	/// </summary>
	public static class OutlineFontTessellator
	{
		// The glyph's outline is taken at this many path units an em.
		const float EmUnits = 1000;

		/// <summary>
		/// One em is size units; the baseline is at y = 0; the front face at z = 0 faces +z, the
		/// back face is at z = -extrusion. gmf gets the glyph's metrics in the same units.
		/// </summary>
		public static Mesh Tessellate(IntPtr hdc, Font font, float size, float extrusion, char c, Material material, ref GlyphMetricsFloat gmf)
		{
			return Tessellate(hdc, font, size, extrusion, c, material, 0.01f, ref gmf);
		}

		/// <param name="deviation">the flattening tolerance, in em</param>
		internal static Mesh Tessellate(IntPtr hdc, Font font, float size, float extrusion, char c, Material material, float deviation, ref GlyphMetricsFloat gmf)
		{
			FontFamily family = font.FontFamily;
			float scale = size / EmUnits;
			float baseline = EmUnits * family.GetCellAscent(font.Style) / family.GetEmHeight(font.Style);
			List<Contour> contours = new List<Contour>();
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddString(c.ToString(), family, (int)font.Style, EmUnits, PointF.Empty, StringFormat.GenericTypographic);
				path.Flatten(null, deviation * EmUnits);
				if (path.PointCount > 0)
				{
					PointF[] points = path.PathPoints;
					byte[] types = path.PathTypes;
					Contour contour = null;
					for (int i = 0; i < points.Length; ++i)
					{
						if ((types[i] & 7) == 0)
						{
							contours.Add(contour = new Contour());
						}
						double[] v = { points[i].X * scale, (baseline - points[i].Y) * scale, 0 };
						double[] last = contour.vertexes.LastOrDefault();
						if (last == null || last[0] != v[0] || last[1] != v[1])
						{
							contour.vertexes.Add(v);
						}
					}
				}
			}
			// A closed figure may end on its first point again; a contour needs three points.
			foreach (Contour contour in contours)
			{
				double[] head = contour.vertexes[0], tail = contour.vertexes.Last();
				if (contour.vertexes.Count > 1 && head[0] == tail[0] && head[1] == tail[1])
				{
					contour.vertexes.RemoveAt(contour.vertexes.Count - 1);
				}
			}
			contours.RemoveAll(contour => contour.vertexes.Count < 3);

			Mesh mesh = Tessellator.Tessellate(contours.ToArray(), TessWinding.TessWindingNonzero, new float[] { 0, 0, 1 }, material, null);

			// The back face: the front's vertices moved to z = -extrusion, its triangles reversed.
			int count = mesh.Vertexes.Count;
			foreach (float[] v in mesh.Vertexes.ToArray())
			{
				mesh.Vertexes.Add(new float[] { v[0], v[1], -extrusion });
			}
			foreach (Primitive front in mesh.Primitives.ToArray())
			{
				Primitive back = new Primitive();
				back.material = front.material;
				back.vertexIndex = front.vertexIndex.Reverse().Select(i => i + count).ToArray();
				back.normal = new float[] { 0, 0, -1 };
				mesh.Primitives.Add(back);
			}

			// The side walls: a quad for each edge, facing out of the glyph. The outlines' sum of
			// signed areas tells which way the outer ones run.
			double area = 0;
			foreach (Contour contour in contours)
			{
				for (int i = 0; i < contour.vertexes.Count; ++i)
				{
					double[] p = contour.vertexes[i], q = contour.vertexes[(i + 1) % contour.vertexes.Count];
					area += p[0] * q[1] - q[0] * p[1];
				}
			}
			int sign = area >= 0 ? 1 : -1;
			int start = 0;
			foreach (Contour contour in contours)
			{
				int n = contour.vertexes.Count;
				for (int i = 0; i < n; ++i)
				{
					int a = start + i, b = start + (i + 1) % n;
					float[] p = mesh.Vertexes[a], q = mesh.Vertexes[b];
					float dx = q[0] - p[0], dy = q[1] - p[1];
					float length = (float)Math.Sqrt(dx * dx + dy * dy);
					Primitive wall = new Primitive();
					wall.vertexIndex = sign > 0 ? new[] { a, a + count, b + count, b } : new[] { b, b + count, a + count, a };
					wall.normal = new float[] { sign * dy / length, -sign * dx / length, 0 };
					mesh.Primitives.Add(wall);
				}
				start += n;
			}

			RectangleF box = contours.Count == 0 ? RectangleF.Empty : RectangleF.FromLTRB(
				mesh.Vertexes.Take(start).Min(v => v[0]), mesh.Vertexes.Take(start).Min(v => v[1]),
				mesh.Vertexes.Take(start).Max(v => v[0]), mesh.Vertexes.Take(start).Max(v => v[1]));
			gmf.gmfBlackBoxX = box.Width;
			gmf.gmfBlackBoxY = box.Height;
			gmf.gmfptGlyphOrigin = new PointF(box.Left, box.Bottom);
			gmf.gmfCellIncX = MeasureAdvance(hdc, font, c) * size;
			gmf.gmfCellIncY = 0;
			return mesh;
		}

		/// <summary>
		/// The advance of a glyph, in em.
		/// </summary>
		internal static float MeasureAdvance(IntPtr hdc, Font font, char c)
		{
			using (Graphics g = Graphics.FromHdc(hdc))
			using (Font em = new Font(font.FontFamily, EmUnits, font.Style, GraphicsUnit.Pixel))
			{
				return g.MeasureString(c.ToString(), em, PointF.Empty, GlyphImage.Format).Width / EmUnits;
			}
		}
	}
}
