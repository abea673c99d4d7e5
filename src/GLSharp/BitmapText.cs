using System;
using System.Collections.Generic;
using System.Drawing;

using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
	/// <summary>
	/// A font for raster text; Color.Empty draws in the current raster colour.
	/// </summary>
	public class BitmapGlyphFont
	{
		public Font font;
		public AntiAliasFormat antiAlias;
		public Color color;

		public BitmapGlyphFont(Font font, AntiAliasFormat antiAlias, Color color)
		{
			this.font = font;
			this.antiAlias = antiAlias;
			this.color = color;
		}
	}

	/// <summary>
	/// A glyph drawn at the raster position.
	/// </summary>
	public class BitmapCharGlyph
	{
		int width, height;
		float advance;
		// RGBA pixels for a coloured glyph, one-bit rows for a raster-coloured one; bottom row first.
		byte[] pixels;
		bool colored;

		internal BitmapCharGlyph(Graphics measure, BitmapGlyphFont font, char c)
		{
			GlyphImage image = new GlyphImage(measure, font.font, font.antiAlias, c);
			width = image.width;
			height = image.height;
			advance = image.advance;
			colored = font.color != Color.Empty;
			int rowBytes = colored ? width * 4 : (width + 7) / 8;
			pixels = new byte[rowBytes * height];
			for (int y = 0; y < height; ++y)
			{
				int row = (height - 1 - y) * rowBytes;
				for (int x = 0; x < width; ++x)
				{
					byte a = image.coverage[y * width + x];
					if (colored)
					{
						pixels[row + x * 4] = font.color.R;
						pixels[row + x * 4 + 1] = font.color.G;
						pixels[row + x * 4 + 2] = font.color.B;
						pixels[row + x * 4 + 3] = (byte)(a * font.color.A / 255);
					}
					else if (a >= 128)
					{
						pixels[row + x / 8] |= (byte)(0x80 >> (x % 8));
					}
				}
			}
		}

		internal float Advance
		{
			get { return advance; }
		}

		internal float Height
		{
			get { return height; }
		}

		/// <summary>
		/// Draws at the raster position and moves it on by the advance.
		/// </summary>
		public void Draw()
		{
			GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
			if (colored)
			{
				GL.DrawPixels(width, height, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
				GL.Bitmap(0, 0, 0, 0, advance, 0, (byte[])null);
			}
			else
			{
				GL.Bitmap(width, height, 0, 0, advance, 0, pixels);
			}
		}
	}

	/// <summary>
	/// Caches the raster glyphs of each font, measured on the device.
	/// </summary>
	public class BitmapGlyphDictionary : IDisposable
	{
		Graphics measure;
		Dictionary<Tuple<BitmapGlyphFont, char>, BitmapCharGlyph> glyphs = new Dictionary<Tuple<BitmapGlyphFont, char>, BitmapCharGlyph>();

		public BitmapGlyphDictionary(IntPtr hdc)
		{
			measure = Graphics.FromHdc(hdc);
		}

		public BitmapCharGlyph this[BitmapGlyphFont font, char c]
		{
			get
			{
				Tuple<BitmapGlyphFont, char> key = Tuple.Create(font, c);
				BitmapCharGlyph glyph;
				if (!glyphs.TryGetValue(key, out glyph))
				{
					glyphs[key] = glyph = new BitmapCharGlyph(measure, font, c);
				}
				return glyph;
			}
		}

		/// <summary>
		/// Draws a string from the raster position; returns its width in pixels.
		/// </summary>
		public float DrawText(string text, BitmapGlyphFont font)
		{
			float width = 0;
			foreach (char c in text)
			{
				BitmapCharGlyph glyph = this[font, c];
				glyph.Draw();
				width += glyph.Advance;
			}
			return width;
		}

		public void Dispose()
		{
			glyphs.Clear();
			measure.Dispose();
		}
	}

	/// <summary>
	/// Raster text, drawn from the current raster position.
	/// </summary>
	public class BitmapTextLabel : TextLabel
	{
		public BitmapTextLabel(string text, BitmapGlyphFont font, TextLayout layout, float charSpace, float lineSpace, BitmapGlyphDictionary dictionary)
			: base(layout, charSpace, lineSpace)
		{
			AddText(text, font, dictionary);
		}

		public void AddText(string text, BitmapGlyphFont font, BitmapGlyphDictionary dictionary)
		{
			Add(text, c =>
			{
				BitmapCharGlyph glyph = dictionary[font, c];
				return new GlyphChar(glyph.Advance, glyph.Height, 0, glyph.Draw);
			});
		}

		/// <summary>
		/// Draws the entries with relative raster moves from the current raster position.
		/// </summary>
		public override void Draw()
		{
			PointF offset = OriginOffset;
			float x = 0, y = 0;
			foreach (LabelChar e in CharList)
			{
				GlyphChar glyph = e as GlyphChar;
				if (glyph != null)
				{
					GL.Bitmap(0, 0, 0, 0, glyph.x + offset.X - x, glyph.y + offset.Y - y, (byte[])null);
					x = glyph.x + offset.X + glyph.width;
					y = glyph.y + offset.Y;
				}
				e.Draw();
			}
		}
	}
}
