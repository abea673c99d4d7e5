using System;
using System.Collections.Generic;
using System.Drawing;

using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
	/// <summary>
	/// A font for textured text: a glyph is drawn size units high.
	/// </summary>
	public class TextureGlyphFont
	{
		public Font font;
		public float size;
		public AntiAliasFormat antiAlias;

		public TextureGlyphFont(Font font, float size, AntiAliasFormat antiAlias)
		{
			this.font = font;
			this.size = size;
			this.antiAlias = antiAlias;
		}
	}

	/// <summary>
	/// A glyph as a white texture whose alpha is its coverage, drawn as a quad one size high.
	/// </summary>
	public class TextureCharGlyph : IDisposable
	{
		/// <summary>The filter of each glyph texture made afterwards.</summary>
		public static TextureMinFilter MinFilter = TextureMinFilter.Linear;
		/// <summary>Whether the glyph textures made afterwards get mipmaps.</summary>
		public static bool UseMipmap;

		// The glyph is drawn at this many pixels an em.
		const float EmPixels = 64;

		int texture;
		// Width of the quad for a height of 1.
		float aspect;

		internal TextureCharGlyph(Graphics measure, TextureGlyphFont font, char c)
		{
			GlyphImage image;
			using (Font em = new Font(font.font.FontFamily, EmPixels, font.font.Style, GraphicsUnit.Pixel))
			{
				image = new GlyphImage(measure, em, font.antiAlias, c);
			}
			aspect = image.advance / image.height;
			byte[] pixels = new byte[image.coverage.Length * 4];
			for (int i = 0; i < image.coverage.Length; ++i)
			{
				pixels[i * 4] = pixels[i * 4 + 1] = pixels[i * 4 + 2] = 255;
				pixels[i * 4 + 3] = image.coverage[i];
			}
			texture = GL.GenTexture();
			GL.BindTexture(TextureTarget.Texture2D, texture);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)MinFilter);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.GenerateMipmap, UseMipmap ? 1 : 0);
			GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
			GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, image.width, image.height, 0,
				OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
		}

		internal float Aspect
		{
			get { return aspect; }
		}

		/// <summary>
		/// Draws the quad from the origin, size high, facing +z; the image's top row at the top.
		/// </summary>
		public void Draw(float size)
		{
			float width = size * aspect;
			GL.BindTexture(TextureTarget.Texture2D, texture);
			GL.Begin(PrimitiveType.Quads);
			GL.Normal3(0f, 0f, 1f);
			GL.TexCoord2(0f, 1f);
			GL.Vertex2(0f, 0f);
			GL.TexCoord2(1f, 1f);
			GL.Vertex2(width, 0f);
			GL.TexCoord2(1f, 0f);
			GL.Vertex2(width, size);
			GL.TexCoord2(0f, 0f);
			GL.Vertex2(0f, size);
			GL.End();
		}

		public void Dispose()
		{
			GL.DeleteTexture(texture);
		}
	}

	/// <summary>
	/// Caches the texture glyphs of each font.
	/// </summary>
	public class TextureGlyphDictionary : IDisposable
	{
		Graphics measure;
		Dictionary<Tuple<TextureGlyphFont, char>, TextureCharGlyph> glyphs = new Dictionary<Tuple<TextureGlyphFont, char>, TextureCharGlyph>();

		public TextureGlyphDictionary(IntPtr hdc)
		{
			measure = Graphics.FromHdc(hdc);
		}

		internal TextureCharGlyph this[TextureGlyphFont font, char c]
		{
			get
			{
				Tuple<TextureGlyphFont, char> key = Tuple.Create(font, c);
				TextureCharGlyph glyph;
				if (!glyphs.TryGetValue(key, out glyph))
				{
					glyphs[key] = glyph = new TextureCharGlyph(measure, font, c);
				}
				return glyph;
			}
		}

		/// <summary>
		/// Draws a string left to right from the current origin.
		/// </summary>
		public void DrawText(string text, TextureGlyphFont font)
		{
			GL.PushMatrix();
			foreach (char c in text)
			{
				TextureCharGlyph glyph = this[font, c];
				glyph.Draw(font.size);
				GL.Translate(font.size * glyph.Aspect, 0, 0);
			}
			GL.PopMatrix();
		}

		public void Dispose()
		{
			foreach (TextureCharGlyph glyph in glyphs.Values)
			{
				glyph.Dispose();
			}
			glyphs.Clear();
			measure.Dispose();
		}
	}

	/// <summary>
	/// Applies a material's terms and its alpha test while a label draws.
	/// </summary>
	public class TextureMaterialChar : LabelChar
	{
		public Material material;

		public TextureMaterialChar(Material material)
		{
			this.material = material;
		}

		internal override void Draw()
		{
			material.ApplyMaterialParams();
			material.ApplyAlphaTest();
		}
	}

	/// <summary>
	/// Sets the colour while a texture label draws, between BeginChar and EndChar.
	/// </summary>
	public class TextureColorMaterialChar : PolygonColorMaterialChar
	{
		public TextureColorMaterialChar(float[] rgba)
			: base(rgba)
		{
		}
	}

	/// <summary>
	/// Textured text.
	/// </summary>
	public class TextureTextLabel : TextLabel
	{
		public TextureTextLabel(TextLayout layout, float charSpace, float lineSpace)
			: base(layout, charSpace, lineSpace)
		{
		}

		public void AddText(string text, TextureGlyphFont font, TextureGlyphDictionary dictionary)
		{
			Add(text, c =>
			{
				TextureCharGlyph glyph = dictionary[font, c];
				return new GlyphChar(font.size * glyph.Aspect, font.size, 0, () => glyph.Draw(font.size));
			});
		}
	}
}
