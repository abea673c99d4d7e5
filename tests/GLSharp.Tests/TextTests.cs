/*
 * Runs xunit tests of text drawing on the shared UI thread with the host control's GL context
 * current. Polygon labels are built through Label, laid out, and checked by glyph position
 * (Places) and bounding box. Other tests check bitmap glyph advance against the raster position,
 * and whether a mipmapped texture glyph draws its shape.
 */
using System;
using System.Drawing;
using System.Linq;

using OpenTK.Graphics.OpenGL;
using Xunit;

namespace GLSharp.Tests
{
	public class TextTests
	{
		static readonly Font Font = new Font("Times New Roman", 10);

		/// <summary>
		/// Places the label at 0,0 and adds the text with glyph outlines in the given format from
		/// the host's device context.
		/// </summary>
		static PolygonTextLabel Label(TextLayout layout, string text, OutlineFontFormat format)
		{
			PolygonTextLabel label = new PolygonTextLabel(layout, 0, 0);
			label.AddText(text, Font, 1, 0.5f, new PolygonGlyphDictionary(Ui.Host.Context.HDC, format));
			return label;
		}

		static float[][] Places(TextLabel label)
		{
			// OfType drops CharList entries that are not GlyphChar, so there is one x,y pair per
			// drawn glyph.
			return label.CharList.OfType<GlyphChar>().Select(e => new[] { e.x, e.y }).ToArray();
		}

		[Fact]
		public void RowsRunDownAndColumnsRunLeftWithTheOriginAtDrawTime()
		{
			Ui.Run(() =>
			{
				PolygonTextLabel rows = Label(TextLayout.RowFill, "AB\nC", OutlineFontFormat.Quad);
				rows.LayOutText();
				// The newline yields no pair: A and B share row y=-1 one unit apart, and C starts
				// the next row at y=-2.
				Assert.Equal(new[] { new float[] { 0, -1 }, new float[] { 1, -1 }, new float[] { 0, -2 } }, Places(rows));
				AABB box = rows.GetAABB();
				Assert.Equal(new float[] { 0, -2, -0.5f }, box.min);
				Assert.Equal(new float[] { 1, -1, -0.25f }, box.center);
				// Origin changes after LayOutText with no new layout, yet GetAABB moves, so the
				// box follows Origin when it is queried.
				rows.Origin = TextOrigin.BottomLeft;
				Assert.Equal(new float[] { 2, 2, 0 }, rows.GetAABB().max);

				PolygonTextLabel columns = Label(TextLayout.ColFill, "AB\nC", OutlineFontFormat.Quad);
				columns.Origin = TextOrigin.BottomRight;
				columns.LayOutText();
				// Columns fill downward, and each new column is one unit further left: C starts at
				// x=-2.
				Assert.Equal(new[] { new float[] { -1, -1 }, new float[] { -1, -2 }, new float[] { -2, -1 } }, Places(columns));
				Assert.Equal(new float[] { -2, 0, -0.5f }, columns.GetAABB().min);
				Assert.Equal(new float[] { 0, 2, 0 }, columns.GetAABB().max);

				columns.ClearText();
				columns.LayOutText();
				// With no text left, the box collapses to all zeros.
				Assert.Equal(new float[3], columns.GetAABB().max);
			});
		}

		[Fact]
		public void QuadAdvancesOneEmAndGlyphMetricsTheGlyphsOwn()
		{
			Ui.Run(() =>
			{
				PolygonTextLabel quad = Label(TextLayout.SingleLine, "il", OutlineFontFormat.Quad);
				PolygonTextLabel metrics = Label(TextLayout.SingleLine, "il", OutlineFontFormat.PolygonGLYPHMETRICS);
				quad.LayOutText();
				metrics.LayOutText();
				// Quad advances each glyph one unit, so two glyphs reach x=2.
				Assert.Equal(2, quad.GetAABB().max[0]);
				Assert.InRange(metrics.GetAABB().max[0], 0.2f, 1.2f);
			});
		}

		[Fact]
		public void DrawTextReturnsItsWidthAndLeavesTheRasterAfterIt()
		{
			// CurrentRasterPosition returns four values: x, y, z, w.
			float[] raster = new float[4];
			float width = Ui.Run(() =>
			{
				BitmapGlyphDictionary dictionary = new BitmapGlyphDictionary(Ui.Host.Context.HDC);
				GL.WindowPos2(10.0f, 20.0f);
				float w = dictionary.DrawText("Hello", new BitmapGlyphFont(Font, AntiAliasFormat.ClearType, Color.White));
				GL.GetFloat(GetPName.CurrentRasterPosition, raster);
				dictionary.Dispose();
				return w;
			});
			Assert.InRange(width, 15, 60);
			// Drawing moves the raster x right by exactly the returned width and leaves y
			// unchanged.
			Assert.Equal(10 + width, raster[0], 2);
			Assert.Equal(20, raster[1], 2);
		}

		[Fact]
		public void MipmappedTextureGlyphIsCompleteAndDrawsItsShape()
		{
			Bitmap frame = Ui.Run(() =>
			{
				GLSControl host = Ui.Host;
				TextureCharGlyph.MinFilter = TextureMinFilter.LinearMipmapNearest;
				// These are statics, so they stay set for later tests in this process.
				TextureCharGlyph.UseMipmap = true;
				TextureGlyphDictionary dictionary = new TextureGlyphDictionary(host.Context.HDC);
				GL.Viewport(0, 0, host.Width, host.Height);
				GL.MatrixMode(MatrixMode.Projection);
				GL.LoadIdentity();
				GL.Ortho(0, 1, 0, 1, -1, 1);
				GL.MatrixMode(MatrixMode.Modelview);
				GL.LoadIdentity();
				GL.ClearColor(Color.Black);
				GL.Clear(ClearBufferMask.ColorBufferBit);
				GL.Disable(EnableCap.Lighting);
				GL.Enable(EnableCap.Texture2D);
				GL.Enable(EnableCap.AlphaTest);
				// Texels with alpha at or below 0.1 are discarded, so only the glyph's shape is
				// written.
				GL.AlphaFunc(AlphaFunction.Greater, 0.1f);
				GL.Color3(Color.White);
				dictionary.DrawText("W", new TextureGlyphFont(Font, 1, AntiAliasFormat.HighQuality));
				GL.Disable(EnableCap.AlphaTest);
				GL.Disable(EnableCap.Texture2D);
				Bitmap b = Capture.CaptureBufferAsBitmapRGBA(ReadBufferMode.Back, 0, 0, host.Width, host.Height, true);
				dictionary.Dispose();
				return b;
			});
			var lit = Enumerable.Range(0, frame.Width * frame.Height)
				.Select(i => new Point(i % frame.Width, i / frame.Width))
				.Where(p => frame.GetPixel(p.X, p.Y).R > 128).ToList();
			// For a 40x50 lit box, the area is 2000, so the count must lie between 100 and 1600.
			int area = (lit.Max(p => p.X) - lit.Min(p => p.X) + 1) * (lit.Max(p => p.Y) - lit.Min(p => p.Y) + 1);
			// An incomplete texture would draw the whole quad untextured.
			Assert.InRange(lit.Count, area / 20, area * 8 / 10);
		}
	}
}
