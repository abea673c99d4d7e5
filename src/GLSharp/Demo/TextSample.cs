/*
 * Builds and draws three kinds of text label (bitmap, polygon and texture), a line of texture text
 * that shows the frame count, and a mesh tessellated from one font character, all in one lit,
 * depth-tested, blended scene. OnSetToRenderingControl must run first: it creates the camera, the
 * light and the glyph dictionaries from Context.HDC, which RenderScene and the mouse handlers then
 * use. OnPreRemovedFromRenderingControl disposes the dictionaries and the mesh. Mouse drags, the
 * wheel and the middle button move, rotate and zoom the camera and invalidate the control to
 * redraw it. A double-click saves the back buffer as a PNG.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace GLSharp.Demo
{
	/// <summary>
	/// テキスト表示のサンプル
	/// </summary>
	public class TextSample : Scene
	{

		Camera cam;
		Light light0;
		EmptyRenderingParams renderingParams;

		// クリアーカラー
		float[] clearColor = new float[4] { 0.05f, 0.05f, 0.1f, 1.0f };

		// フレームカウント
		int frameCount = 0;

		// 表示に使用するビットマップフォント
		BitmapGlyphDictionary bitmapGlyphDictionary;
		BitmapTextLabel bitmapTextLabel;
		BitmapGlyphFont bitmapFont;

		// 表示に使用するポリゴンフォント
		PolygonGlyphDictionary polygonGlyphDictionary;
		PolygonTextLabel polygonTextLabel;
		PolygonGlyphFont polygonFont;

		// 表示に使用するテクスチャフォント
		TextureGlyphDictionary textureGlyphDictionary;
		TextureTextLabel textureTextLabel;
		TextureGlyphFont textureFont;
		Material textureTextMaterial = Material.GetWhiteDefaultMaterial();

		Mesh あ;
		/// <summary>
		/// The translation applied just before あ is drawn, so the mesh appears at (4, -5, 0) in
		/// view space.
		/// </summary>
		Position 場所 = new Position(new float[3] { 4f, -5f, 0f });
		/// <summary>
		/// Passed by ref to OutlineFontTessellator.Tessellate when あ is built, and filled in beside
		/// the mesh.
		/// </summary>
		GlyphMetricsFloat gmf_あ;

		// 初期設定
		public TextSample()
			: base(new ImmediateFrameController())
		{ }

		protected override void OnSetToRenderingControl(EventArgs e)
		{
			Context.MakeCurrent();

			this.renderingParams = new EmptyRenderingParams();

			this.cam = new Camera(0.0f, 0.0f, 20.0f,
				0.0f, 0.0f, 0.0f,
				0.0f, 1.0f, 0.0f);
			// Sets the field of view from an ortho height of 20, which gives the perspective view
			// a scale set in ortho-height terms.
			this.cam.SetFovyFromOrthoHeight(20.0f);

			this.light0 = new Light(LightName.Light0,
				LightType.SpotLight,
				0.0f, 0.0f, 7.0f,
				-0.3f, -0.3f, -1.0f);

			// ビットマップフォントの設定
			this.bitmapGlyphDictionary = new BitmapGlyphDictionary(this.Context.HDC);
			bitmapFont = new BitmapGlyphFont(new System.Drawing.Font("ＭＳ ゴシック", 12, FontStyle.Bold),
				AntiAliasFormat.HighQuality, Color.DeepSkyBlue);
			bitmapTextLabel = new BitmapTextLabel("GLSharp\nDemo",
				bitmapFont,
				TextLayout.HorizontalFill,
				0, 0,
				bitmapGlyphDictionary);
			BitmapGlyphFont bitmapFont2 = new BitmapGlyphFont(new System.Drawing.Font("Times New Roman", 12, FontStyle.Regular),
				AntiAliasFormat.MonoBit,
				Color.Empty);
			bitmapTextLabel.AddText("\nOpenGL Version : " + glp.GLVersionString,
				bitmapFont2,
				bitmapGlyphDictionary);
			Version glv2 = new Version(2, 0, 0, 0);
			// The shading language version string is queried from OpenGL only on version 2.0 or
			// later, so on older contexts that line is left out of the label.
			if (GLSharp.glp.GLVersion >= glv2)
			{
				bitmapTextLabel.AddText("\nShading language version : " + GL.GetString(StringName.ShadingLanguageVersion),
					bitmapFont2,
					bitmapGlyphDictionary);
			}
			bitmapTextLabel.AddText("\nVendor : " + GL.GetString(StringName.Vendor),
				bitmapFont2,
				bitmapGlyphDictionary);
			bitmapTextLabel.AddText("\nRenderer : " + GL.GetString(StringName.Renderer),
				bitmapFont2,
				bitmapGlyphDictionary);
			// Lays out all text added so far, so every AddText call must come before it; each "\n"
			// in the added text starts a new line.
			bitmapTextLabel.LayOutText();
			bitmapTextLabel.Origin = TextOrigin.TopLeft;

			// ポリゴンフォントの設定
			this.polygonGlyphDictionary = new PolygonGlyphDictionary(this.Context.HDC,
				OutlineFontFormat.Quad);
			this.polygonFont = new PolygonGlyphFont(new System.Drawing.Font("ＭＳ ゴシック", 10.0f, FontStyle.Italic),
				1.0f, 0.013f, 0.5f,
				OutlineFontFormat.Quad);

			// ポリゴンテキストラベル
			this.polygonTextLabel = new PolygonTextLabel(
				TextLayout.RowFill,
				0.0f, 0.0f);
			// 白
			this.polygonTextLabel.CharList.Add(new PolygonMaterialChar(Material.GetWhiteDefaultMaterial(), PolygonMaterialChar.Mode.Front));
			// 色色
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar.BeginChar(MaterialFace.FrontAndBack,
				ColorMaterialParameter.AmbientAndDiffuse));
			// CharList is read in order, so each color entry sits directly before the glyphs added
			// after it. The Begin and End entries bracket the whole colored run.
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar(new float[4] { 1.0f, 1.0f, 1.0f, 1.0f }));
			this.polygonTextLabel.AddText("GLSharp Demo", polygonFont, polygonGlyphDictionary);
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar(new float[4] { 1.0f, 0.0f, 0.0f, 1.0f }));
			System.Drawing.Font font = new Font("ＭＳ 明朝", 10.0f, FontStyle.Regular);
			// For the eight characters, the first number steps down from 1.5 to 0.1 by 0.2 and the
			// second steps up from 0.1 to 1.5 by 0.2.
			polygonTextLabel.AddText("\nポ", font, 1.5f, 0.1f, polygonGlyphDictionary);
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar(new float[4] { 0.0f, 1.0f, 0.0f, 1.0f }));
			polygonTextLabel.AddText("リ", font, 1.3f, 0.3f, polygonGlyphDictionary);
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar(new float[4] { 0.0f, 0.0f, 1.0f, 1.0f }));
			polygonTextLabel.AddText("ゴ", font, 1.1f, 0.5f, polygonGlyphDictionary);
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar(new float[4] { 1.0f, 1.0f, 0.0f, 1.0f }));
			polygonTextLabel.AddText("ン", font, 0.9f, 0.7f, polygonGlyphDictionary);
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar(new float[4] { 1.0f, 0.0f, 1.0f, 1.0f }));
			polygonTextLabel.AddText("テ", font, 0.7f, 0.9f, polygonGlyphDictionary);
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar(new float[4] { 0.0f, 1.0f, 1.0f, 1.0f }));
			polygonTextLabel.AddText("キ", font, 0.5f, 1.1f, polygonGlyphDictionary);
			// This entry's alpha of 0.6 is the only one below 1 in this label, and Blend is
			// enabled later in this method.
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar(new float[4] { 1.0f, 1.0f, 1.0f, 0.6f }));
			polygonTextLabel.AddText("ス", font, 0.3f, 1.3f, polygonGlyphDictionary);
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar(new float[4] { 1.0f, 0.0f, 0.0f, 1.0f }));
			polygonTextLabel.AddText("ト", font, 0.1f, 1.5f, polygonGlyphDictionary);
			this.polygonTextLabel.CharList.Add(new PolygonColorMaterialChar.EndChar());
			this.polygonTextLabel.LayOutText();
			this.polygonTextLabel.Origin = TextOrigin.BottomLeft;


			// テクスチャフォントの設定
			TextureCharGlyph.MinFilter = TextureMinFilter.LinearMipmapNearest;
			// These are static settings, so they are set before the texture dictionary and font
			// below are built, and they hold for every TextureCharGlyph made after this point.
			TextureCharGlyph.UseMipmap = true;
			this.textureGlyphDictionary = new TextureGlyphDictionary(this.Context.HDC);
			this.textureFont = new TextureGlyphFont(new System.Drawing.Font("ＭＳ Ｐ明朝", 10.0f), 0.7f, AntiAliasFormat.MonoBit);

			// テクスチャテキストラベル
			this.textureTextLabel = new TextureTextLabel(
				TextLayout.ColFill,
				0.0f, 0.0f);
			TextureMaterialChar tmatC = new TextureMaterialChar(Material.GetWhiteDefaultMaterial());
			// Turns on alpha testing in the white material that starts this label.
			tmatC.material.alphaTestEnabled = true;
			this.textureTextLabel.CharList.Add(tmatC);

			this.textureTextLabel.CharList.Add(new TextureColorMaterialChar.BeginChar(MaterialFace.FrontAndBack,
				ColorMaterialParameter.AmbientAndDiffuse));
			this.textureTextLabel.CharList.Add(new TextureColorMaterialChar(new float[4] { 1.0f, 0.5f, 0.2f, 1.0f }));
			this.textureTextLabel.AddText("テクスチャ テキスト\n",
				textureFont,
				textureGlyphDictionary);
			this.textureTextLabel.CharList.Add(new TextureColorMaterialChar(new float[4] { 1.0f, 0.0f, 0.0f, 1.0f }));
			this.textureTextLabel.AddText("T",
				textureFont,
				textureGlyphDictionary);
			this.textureTextLabel.CharList.Add(new TextureColorMaterialChar(new float[4] { 0.1f, 0.4f, 0.8f, 1.0f }));
			this.textureTextLabel.AddText("exture ",
				textureFont,
				textureGlyphDictionary);
			this.textureTextLabel.CharList.Add(new TextureColorMaterialChar(new float[4] { 1.0f, 0.0f, 0.0f, 1.0f }));
			this.textureTextLabel.AddText("T",
				textureFont,
				textureGlyphDictionary);
			this.textureTextLabel.CharList.Add(new TextureColorMaterialChar(new float[4] { 0.1f, 0.8f, 0.4f, 1.0f }));
			this.textureTextLabel.AddText("ext ",
				textureFont,
				textureGlyphDictionary);
			this.textureTextLabel.CharList.Add(new TextureColorMaterialChar.EndChar());
			// Here Origin is set before LayOutText, the reverse of the order used for the bitmap
			// and polygon labels.
			this.textureTextLabel.Origin = TextOrigin.BottomRight;
			this.textureTextLabel.LayOutText();

			// ポリゴン文字のメッシュ
			あ = OutlineFontTessellator.Tessellate(Context.HDC,
				new Font("ＭＳ 明朝", 1.0f, FontStyle.Bold),
				4.0f,
				1.0f,
				'\u3042',
				new Material("あ", Color.Crimson, 1.0f),
				ref gmf_あ);

			// OpenGLの状態の設定
			GL.ClearColor(clearColor[0],
				clearColor[1],
				clearColor[2],
				clearColor[3]);

			GL.Enable(EnableCap.DepthTest);
			// With Lequal, a fragment at the same depth as one already drawn still passes.
			GL.DepthFunc(DepthFunction.Lequal);
			GL.Hint(HintTarget.PerspectiveCorrectionHint,
				HintMode.Nicest);

			// Back faces are culled, so glyph faces and mesh faces pointing away from the camera
			// are not drawn.
			GL.Enable(EnableCap.CullFace);
			GL.CullFace(CullFaceMode.Back);

			// Standard alpha blending: the result is src·alpha + dst·(1 − alpha).
			GL.Enable(EnableCap.Blend);
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha,
				BlendingFactorDest.OneMinusSrcAlpha);
			GL.LightModel(LightModelParameter.LightModelLocalViewer, 1);

			// SetProjection needs cam, which is created above, so this call must stay after it.
			SetProjection();
		}

		public void SetProjection()
		{
			// ビューポート、プロジェクション行列の設定
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadIdentity();
			GL.Viewport(0, 0,
				RenderingControl.ClientRectangle.Width,
				RenderingControl.ClientRectangle.Height);
			this.cam.SetAspect(RenderingControl.ClientSize);
			this.cam.ApplyProjection();
		}

		/// <summary>
		/// Releases the objects that OnSetToRenderingControl created from Context.HDC, plus the
		/// mesh.
		/// </summary>
		protected override void OnPreRemovedFromRenderingControl(EventArgs e)
		{
			// デバイスコンテキストを開放する
			this.bitmapGlyphDictionary.Dispose();
			this.polygonGlyphDictionary.Dispose();
			this.textureGlyphDictionary.Dispose();
			あ.Dispose();
		}

		protected override void RenderScene()
		{
			// フレームカウントを増やす
			frameCount += 1;

			// スクリーンのクリア
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

			// ビュー行列のセット
			GL.MatrixMode(MatrixMode.Modelview);
			// The modelview is identity until cam.ApplyView below.
			GL.LoadIdentity();

			// light0を設定
			GL.Enable(EnableCap.Lighting);
			// Called before ApplyView, so any light position this sends is transformed by the
			// identity matrix and stays fixed relative to the eye.
			this.light0.ON();

			// ビュー行列の適用
			cam.ApplyView();

			// ライティングを無効にする
			GL.Disable(EnableCap.Lighting);

			// テクスチャマッピングを無効に
			GL.Disable(EnableCap.Texture2D);

			// アルファテストの有効化、アルファ関数の設定
			GL.Enable(EnableCap.AlphaTest);
			// Only fragments with alpha above 1/256 (0.00390625) pass, so fully transparent pixels
			// of the bitmap text are dropped.
			GL.AlphaFunc(AlphaFunction.Greater, 0.0039062500f);








			// ここから文字表示


			// 文字色の設定
			GL.Color3(Color.Tomato);
			// 文字を配置する位置を設定
			GL.RasterPos3(0.0f, 6.0f, 1.0f);
			// 文字列の表示
			bitmapTextLabel.Draw();

			// アルファテストを無効に
			GL.Disable(EnableCap.AlphaTest);

			// 座標系を保存
			GL.PushMatrix();
			// 座標系の移動
			GL.Translate(-6.0f, 1.0f, 3.0f);

			// ライティングの有効化
			GL.Enable(EnableCap.Lighting);
			// light0をオンにする
			this.light0.ON();
			// ポリゴンの文字列を表示
			this.polygonTextLabel.Draw();

			// 座標系を戻す
			GL.PopMatrix();

			// アルファテストの有効化
			GL.Enable(EnableCap.AlphaTest);
			// アルファ関数の設定
			GL.AlphaFunc(AlphaFunction.Greater, 0.1f);
			// テクスチャマッピングの有効化
			GL.Enable(EnableCap.Texture2D);

			// 座標系を保存
			GL.PushMatrix();
			// 座標系の移動
			GL.Translate(-6.0f, -4.0f, 5.0f);

			// テクスチャ文字列を表示
			this.textureTextLabel.Draw();
			
			// 座標系を戻す
			GL.PopMatrix();

			// 座標系を保存
			GL.PushMatrix();
			// 座標系の移動
			GL.Translate(-6.0f, -4.7f, 5.0f);

			// テクスチャ文字列を表示
			this.textureTextMaterial.ApplyMaterialParams();
			// Drawn directly through the dictionary, with no label, so the string is rebuilt every
			// frame from the count; the white material applied just before sets its material.
			this.textureGlyphDictionary.DrawText(
				"Frame count = " + frameCount.ToString(),
				textureFont);

			// 座標系を戻す
			GL.PopMatrix();

			// アルファテストの無効化
			GL.Disable(EnableCap.AlphaTest);
			// テクスチャマッピングの無効化
			GL.Disable(EnableCap.Texture2D);









			// ここからあ


			// 座標系を保存
			GL.PushMatrix();

			// 座標系の移動
			場所.ApplyPosition();
			// 文字を描画
			あ.Draw(renderingParams);

			// 座標系を戻す
			GL.PopMatrix();
		}

		// サイズが変わった時の処理
		public override void OnClientSizeChanged()
		{
			SetProjection();
		}

		/// <summary>
		/// The mouse position from the last move or press; drag deltas are measured from here.
		/// </summary>
		Point lastPos = new Point();

		public override void OnMouseMove(MouseEventArgs e)
		{
			float dx = e.X - lastPos.X;
			// Reversed because screen Y grows downward, so moving the mouse up gives a positive
			// dy.
			float dy = lastPos.Y - e.Y;

			switch (e.Button)
			{
				case System.Windows.Forms.MouseButtons.Left:
					{
						float dist = this.cam.GetDistanceFromCenter();
						// The pan is scaled by the distance to the center. For example, at
						// distance 20 a 10-pixel drag moves 20 × 0.002 × 10 = 0.4 units.
						this.cam.TranslateOnViewWithCenter(
							dist * 0.002f * dx,
							dist * 0.002f * dy,
							0.0f);
						this.RenderingControl.Invalidate();
					}
					break;
				case System.Windows.Forms.MouseButtons.Right:
					{
						// This is an exact match, so Shift combined with Ctrl or Alt falls to the
						// else branch.
						if (Control.ModifierKeys == Keys.Shift)
						{
							if (dx != 0)
							{
								this.cam.RotateC(dx);
							}
							this.RenderingControl.Invalidate();
						}
						else
						{
							if (dx != 0)
							{
								this.cam.RotateH(dx);
							}
							if (dy != 0)
							{
								this.cam.RotateV(dy);
							}
							this.RenderingControl.Invalidate();
						}
					}
					break;
				case System.Windows.Forms.MouseButtons.Middle:
					{
						// For example, dy = 20 gives a factor of 1.1 and dy = −20 gives 0.9.
						this.cam.Zoom(1.0f + dy * 0.005f);
						this.RenderingControl.Invalidate();
					}
					break;
				// With both buttons held, vertical motion drives the third axis instead of the
				// second, at twice the left-button scale.
				case System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right:
					{
						float dist = this.cam.GetDistanceFromCenter();
						this.cam.TranslateOnViewWithCenter(
							dist * 0.004f * dx,
							0.0f,
							dist * 0.004f * dy);
						this.RenderingControl.Invalidate();
					}
					break;
				case System.Windows.Forms.MouseButtons.None:
				default:
					break;
			}

			// Updated for every button case, including none, so the next drag starts from the
			// current position.
			lastPos = e.Location;
		}

		public override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// One wheel notch (Delta 120) gives a factor of 1.1, and −120 gives 0.9.
			cam.Zoom(1.0f + e.Delta / 120.0f * 0.1f);
			this.RenderingControl.Invalidate();
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			// Reset on press, so the first move of a drag measures from the press point.
			lastPos = e.Location;
		}

		//画面のキャプチャ処理
		public override void OnMouseDoubleClick(MouseEventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Title = "画面のキャプチャ";
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				// Reads the full client area from the back buffer.
				Bitmap bitmap = Capture.CaptureBufferAsBitmapRGBA(
					ReadBufferMode.Back,
					0,
					0,
					RenderingControl.ClientSize.Width,
					RenderingControl.ClientSize.Height,
					true);
				// Always saved as PNG, whatever extension the chosen file name has.
				bitmap.Save(sfd.FileName, System.Drawing.Imaging.ImageFormat.Png);
				bitmap.Dispose();
			}
			sfd.Dispose();
		}
	}
}
