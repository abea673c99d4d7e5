using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
	/// <summary>
	/// How an outline glyph advances: Quad, one em (a full-width cell); PolygonGLYPHMETRICS, the
	/// glyph's own advance.
	/// </summary>
	public enum OutlineFontFormat { Quad, PolygonGLYPHMETRICS }

	/// <summary>
	/// A font for extruded text: size and extrusion in units, deviation (the flattening
	/// tolerance) in em.
	/// </summary>
	public class PolygonGlyphFont
	{
		public Font font;
		public float size;
		public float deviation;
		public float extrusion;
		public OutlineFontFormat format;

		public PolygonGlyphFont(Font font, float size, float deviation, float extrusion, OutlineFontFormat format)
		{
			this.font = font;
			this.size = size;
			this.deviation = deviation;
			this.extrusion = extrusion;
			this.format = format;
		}
	}

	/// <summary>
	/// An extruded glyph of unit size and depth, compiled into a display list.
	/// </summary>
	class PolygonCharGlyph : IDisposable
	{
		DisplayList list = new DisplayList("glyph");
		internal GlyphMetricsFloat metrics;

		public PolygonCharGlyph(IntPtr hdc, PolygonGlyphFont font, char c)
		{
			using (Mesh mesh = OutlineFontTessellator.Tessellate(hdc, font.font, 1, 1, c,
				Material.GetWhiteDefaultMaterial(), font.deviation, ref metrics))
			{
				list.NewList(ListMode.Compile);
				foreach (Primitive p in mesh.Primitives)
				{
					mesh.DrawPrimitive(p);
				}
				list.EndList();
			}
		}

		public void Draw(float size, float extrusion)
		{
			GL.Enable(EnableCap.Normalize);
			GL.PushMatrix();
			GL.Scale(size, size, extrusion);
			list.CallList();
			GL.PopMatrix();
		}

		public void Dispose()
		{
			list.Dispose();
		}
	}

	/// <summary>
	/// Caches each outline glyph once and draws it at any size and extrusion.
	/// </summary>
	public class PolygonGlyphDictionary : IDisposable
	{
		IntPtr hdc;
		internal OutlineFontFormat format;
		Dictionary<Tuple<string, FontStyle, float, char>, PolygonCharGlyph> glyphs = new Dictionary<Tuple<string, FontStyle, float, char>, PolygonCharGlyph>();

		public PolygonGlyphDictionary(IntPtr hdc, OutlineFontFormat format)
		{
			this.hdc = hdc;
			this.format = format;
		}

		internal PolygonCharGlyph this[PolygonGlyphFont font, char c]
		{
			get
			{
				Tuple<string, FontStyle, float, char> key = Tuple.Create(font.font.FontFamily.Name, font.font.Style, font.deviation, c);
				PolygonCharGlyph glyph;
				if (!glyphs.TryGetValue(key, out glyph))
				{
					glyphs[key] = glyph = new PolygonCharGlyph(hdc, font, c);
				}
				return glyph;
			}
		}

		public void Dispose()
		{
			foreach (PolygonCharGlyph glyph in glyphs.Values)
			{
				glyph.Dispose();
			}
			glyphs.Clear();
		}
	}

	/// <summary>
	/// Applies a material's terms to a face while a label draws.
	/// </summary>
	public class PolygonMaterialChar : LabelChar
	{
		public enum Mode { Front = MaterialFace.Front }

		public Material material;
		Mode mode;

		public PolygonMaterialChar(Material material, Mode mode)
		{
			this.material = material;
			this.mode = mode;
		}

		internal override void Draw()
		{
			material.ApplyMaterialParams((MaterialFace)mode);
		}
	}

	/// <summary>
	/// Sets the colour while a label draws; BeginChar enables colour material, EndChar disables it.
	/// </summary>
	public class PolygonColorMaterialChar : LabelChar
	{
		float[] color;

		public PolygonColorMaterialChar(float[] rgba)
		{
			color = rgba;
		}

		internal override void Draw()
		{
			GL.Color4(color);
		}

		public class BeginChar : LabelChar
		{
			MaterialFace face;
			ColorMaterialParameter parameter;

			public BeginChar(MaterialFace face, ColorMaterialParameter parameter)
			{
				this.face = face;
				this.parameter = parameter;
			}

			internal override void Draw()
			{
				GL.ColorMaterial(face, parameter);
				GL.Enable(EnableCap.ColorMaterial);
			}
		}

		public class EndChar : LabelChar
		{
			internal override void Draw()
			{
				GL.Disable(EnableCap.ColorMaterial);
			}
		}
	}

	/// <summary>
	/// Extruded text.
	/// </summary>
	public class PolygonTextLabel : TextLabel
	{
		public PolygonTextLabel(TextLayout layout, float charSpace, float lineSpace)
			: base(layout, charSpace, lineSpace)
		{
		}

		public void AddText(string text, PolygonGlyphFont font, PolygonGlyphDictionary dictionary)
		{
			Add(text, c =>
			{
				PolygonCharGlyph glyph = dictionary[font, c];
				float advance = font.format == OutlineFontFormat.Quad ? font.size : glyph.metrics.gmfCellIncX * font.size;
				return new GlyphChar(advance, font.size, font.extrusion, () => glyph.Draw(font.size, font.extrusion));
			});
		}

		/// <summary>
		/// Adds text in a font of the dictionary's format.
		/// </summary>
		public void AddText(string text, Font font, float size, float extrusion, PolygonGlyphDictionary dictionary)
		{
			AddText(text, new PolygonGlyphFont(font, size, 0.01f, extrusion, dictionary.format), dictionary);
		}

		public void ClearText()
		{
			CharList.Clear();
		}

		/// <summary>
		/// The laid-out block where it draws, with its depth.
		/// </summary>
		public AABB GetAABB()
		{
			PointF offset = OriginOffset;
			float depth = CharList.OfType<GlyphChar>().Select(e => e.depth).DefaultIfEmpty(0).Max();
			return new AABB(new[]
			{
				new float[] { left + offset.X, bottom + offset.Y, -depth },
				new float[] { right + offset.X, top + offset.Y, 0 },
			});
		}
	}
}
