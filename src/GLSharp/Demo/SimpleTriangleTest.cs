/*
 * Draws one triangle in immediate-mode OpenGL through an orthographic camera, with a red, a green
 * and a blue corner blended smoothly across its face. The camera is built in the constructor. GL
 * state and the projection are set only once the scene is attached to a rendering control.
 * SetProjection runs again on every resize, so the viewport and aspect follow the control's client
 * area.
 */
using GLSharp;
using System;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace GLSharp.Demo
{
	/// <summary>
	/// 単純な３角形の表示テスト
	/// </summary>
	public class SimpleTriangleTest : Scene
	{
		Camera cam;

		/// <summary>
		/// 初期化処理
		/// </summary>
		public SimpleTriangleTest()
			: base(new ImmediateFrameController())
		{
			this.cam = new Camera(0.0f,
				0.0f, 10.0f, 0.0f, 0.0f,
				0.0f, 0.0f, 1.0f, 0.0f);

			this.cam.ProjectionMode = ProjectionMode.Orthographic;
			this.cam.orthoHeight = 2;
		}

		protected override void OnSetToRenderingControl(EventArgs e)
		{
			// OpenGL を使ってレンダリングするための準備を行なう
			Context.MakeCurrent();

			// 背景色を黒に設定
			GL.ClearColor(System.Drawing.Color.Black);

			// デプスバッファ、ライティング、テクスチャーマッピングを無効にする
			GL.Disable(EnableCap.DepthTest);
			GL.Disable(EnableCap.Lighting);
			GL.Disable(EnableCap.Texture2D);

			//プロジェクション行列の設定
			SetProjection();
		}

		protected override void OnPreRemovedFromRenderingControl(EventArgs e)
		{
		}

		public void SetProjection()
		{
			// ビューポート、プロジェクション行列の設定
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadIdentity();
			// The projection matrix was reset to identity above, so the camera's projection is
			// applied to a clean matrix.
			GL.Viewport(0, 0,
				RenderingControl.ClientRectangle.Width,
				RenderingControl.ClientRectangle.Height);
			this.cam.SetAspect(RenderingControl.ClientSize);
			this.cam.ApplyProjection();
		}

		/// <summary>
		/// 表示処理
		/// </summary>
		protected override void RenderScene()
		{
			// スクリーンのクリア
			GL.Clear(ClearBufferMask.ColorBufferBit);

			// ビュー行列のセット
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadIdentity();

			// ビュー行列の適用
			cam.ApplyView();

			//シェーディングモード
			GL.ShadeModel(ShadingModel.Smooth);

			// 描画開始
			GL.Begin(BeginMode.Triangles);

			// 3角形を描く処理
			GL.Color3(1.0f, 0.0f, 0.0f);
			// Each Color3 sets the current color that the next Vertex2 captures, so each corner
			// gets its own color; every vertex has z = 0.
			GL.Vertex2(-0.8f, -0.6f);
			GL.Color3(0.0f, 1.0f, 0.0f);
			GL.Vertex2(0.8f, -0.6f);
			GL.Color3(0.0f, 0.0f, 1.0f);
			GL.Vertex2(0.0f, 0.8f);

			// 描画終了
			GL.End();

			// グラフィックコマンドの完了を待機
			GL.Finish();
		}

		// サイズが変わった時の処理
		public override void OnClientSizeChanged()
		{
			SetProjection();
		}
	}
}
