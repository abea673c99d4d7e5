using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.InteropServices;

using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
	/// <summary>
	/// How glyph images are drawn.
	/// </summary>
	public enum AntiAliasFormat
	{
		MonoBit = TextRenderingHint.SingleBitPerPixelGridFit,
		HighQuality = TextRenderingHint.AntiAliasGridFit,
		ClearType = TextRenderingHint.ClearTypeGridFit,
	}

	public enum TextLayout
	{
		/// <summary>Rows, left to right; '\n' starts the next row below.</summary>
		HorizontalFill,
		RowFill,
		SingleLine,
		/// <summary>Columns, top to bottom; '\n' starts the next column to the left.</summary>
		ColFill,
	}

	/// <summary>
	/// Which corner of a laid-out label sits at the drawing origin.
	/// </summary>
	public enum TextOrigin { TopLeft, BottomLeft, BottomRight }

	/// <summary>
	/// An entry of a label: a glyph, a line break, or a state (material, colour) that applies
	/// while the label draws and takes no room.
	/// </summary>
	public abstract class LabelChar
	{
		internal abstract void Draw();
	}

	/// <summary>
	/// A glyph of a label: its cell's size and depth, and how it draws.
	/// </summary>
	sealed class GlyphChar : LabelChar
	{
		internal float width, height, depth;
		// The bottom-left corner of the cell, set by LayOutText.
		internal float x, y;
		Action draw;

		public GlyphChar(float width, float height, float depth, Action draw)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.draw = draw;
		}

		internal override void Draw()
		{
			draw();
		}
	}

	sealed class NewLineChar : LabelChar
	{
		internal override void Draw()
		{
		}
	}

	/// <summary>
	/// The layout that the bitmap, polygon and texture labels share.
	/// </summary>
	public abstract class TextLabel
	{
		TextLayout layout;
		float charSpace;
		float lineSpace;
		// The laid-out block.
		internal float left, bottom, right, top;

		protected TextLabel(TextLayout layout, float charSpace, float lineSpace)
		{
			this.layout = layout;
			this.charSpace = charSpace;
			this.lineSpace = lineSpace;
		}

		public List<LabelChar> CharList { get; } = new List<LabelChar>();

		/// <summary>
		/// Applied when the label draws, so it may be set before or after LayOutText.
		/// </summary>
		public TextOrigin Origin { get; set; }

		internal void Add(string text, Func<char, LabelChar> glyph)
		{
			foreach (char c in text)
			{
				CharList.Add(c == '\n' ? new NewLineChar() : glyph(c));
			}
		}

		/// <summary>
		/// Places the glyph entries in rows (in columns for ColFill).
		/// </summary>
		public void LayOutText()
		{
			bool columns = layout == TextLayout.ColFill;
			List<List<GlyphChar>> lines = new List<List<GlyphChar>> { new List<GlyphChar>() };
			foreach (LabelChar e in CharList)
			{
				if (e is NewLineChar)
				{
					lines.Add(new List<GlyphChar>());
				}
				else if (e is GlyphChar)
				{
					lines[lines.Count - 1].Add((GlyphChar)e);
				}
			}
			left = bottom = right = top = 0;
			// Rows: the top of the row; columns: the right of the column.
			float line = 0;
			float pitch = 0;
			foreach (List<GlyphChar> entries in lines)
			{
				if (entries.Count > 0)
				{
					pitch = entries.Max(e => columns ? e.width : e.height);
				}
				float along = 0;
				foreach (GlyphChar e in entries)
				{
					if (columns)
					{
						e.x = line - pitch;
						e.y = along - e.height;
						along -= e.height + charSpace;
					}
					else
					{
						e.x = along;
						e.y = line - pitch;
						along += e.width + charSpace;
					}
				}
				if (columns)
				{
					bottom = Math.Min(bottom, along + (entries.Count > 0 ? charSpace : 0));
					left = line - pitch;
				}
				else
				{
					right = Math.Max(right, along - (entries.Count > 0 ? charSpace : 0));
					bottom = line - pitch;
				}
				line -= pitch + lineSpace;
			}
		}

		/// <summary>
		/// Where the block's corner at the origin puts the block's own (0, 0).
		/// </summary>
		internal PointF OriginOffset
		{
			get
			{
				switch (Origin)
				{
					case TextOrigin.BottomLeft:
						return new PointF(-left, -bottom);
					case TextOrigin.BottomRight:
						return new PointF(-right, -bottom);
					default:
						return new PointF(-left, -top);
				}
			}
		}

		/// <summary>
		/// Draws the entries in order, each glyph at its place from the current origin.
		/// </summary>
		public virtual void Draw()
		{
			PointF offset = OriginOffset;
			foreach (LabelChar e in CharList)
			{
				GlyphChar glyph = e as GlyphChar;
				if (glyph != null)
				{
					GL.PushMatrix();
					GL.Translate(glyph.x + offset.X, glyph.y + offset.Y, 0);
					e.Draw();
					GL.PopMatrix();
				}
				else
				{
					e.Draw();
				}
			}
		}
	}

	/// <summary>
	/// A glyph drawn by System.Drawing: its coverage (alpha), rows top-down.
	/// </summary>
	class GlyphImage
	{
		public int width, height;
		public float advance;
		public byte[] coverage;

		// Typographic, and counting trailing spaces, so a space measures its own advance.
		public static readonly StringFormat Format = MeasuringFormat();

		static StringFormat MeasuringFormat()
		{
			StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			return format;
		}

		/// <param name="measure">the device's graphics, which the advance is measured on</param>
		public GlyphImage(Graphics measure, Font font, AntiAliasFormat antiAlias, char c)
		{
			string s = c.ToString();
			advance = measure.MeasureString(s, font, PointF.Empty, Format).Width;
			width = Math.Max(1, (int)Math.Ceiling(advance));
			height = Math.Max(1, (int)Math.Ceiling(font.GetHeight(measure)));
			coverage = new byte[width * height];
			using (Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.TextRenderingHint = (TextRenderingHint)antiAlias;
					g.Clear(Color.Transparent);
					g.DrawString(s, font, Brushes.White, 0, 0, Format);
				}
				BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				byte[] argb = new byte[width * height * 4];
				Marshal.Copy(data.Scan0, argb, 0, argb.Length);
				bitmap.UnlockBits(data);
				for (int i = 0; i < coverage.Length; ++i)
				{
					coverage[i] = argb[i * 4 + 3];
				}
			}
		}
	}
}
