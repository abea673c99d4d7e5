/*
 * Draws a single textured square in an OpenGL scene that the user can orbit, pan and zoom with the
 * mouse. The base scene gets an immediate frame controller. Attaching to a rendering control
 * builds the camera, light and quad mesh and sets the fixed GL state, and removal disposes the
 * mesh. The projection is set at setup and again on resize, while RenderScene only clears, applies
 * the view and light, and draws the quad.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;

using System.Windows;
using System.Windows.Forms;
using System.Drawing;

using GLSharp;

public class TextureSample : Scene
{
	Camera cam;
	Light light0;
	EmptyRenderingParams renderingParams;

	Mesh quad;

	
	float[] clearColor = {0.1f, 0.2f, 0.3f, 0.0f};
	float quadWidth = 10;


	public TextureSample():base(new ImmediateFrameController())
	{
	}
	
	
	protected override void OnSetToRenderingControl(EventArgs e)
	{
		this.Context.MakeCurrent();
		
		cam = new Camera(0, 0, 50, 0, 0, 0, 0, 1, 0);
        // Eye 50 units out on +Z; the field of view is derived from an ortho height of 20, so
        // orthoHeight must be set before SetFovyFromOrthoHeight.
        cam.orthoHeight = 20;
        cam.SetFovyFromOrthoHeight();
		light0 = new Light(LightName.Light0, LightType.Ambient, 0, 0, 7, -0.3f, -0.3f, -1);

		renderingParams = new EmptyRenderingParams();
		
		quad = new Mesh();
		// Half-width, so the quad spans -5 to 5 on X and Y. The vertices run counter-clockwise as
		// seen from +Z, the side facing the camera, so back-face culling keeps them.
		float w = quadWidth/2;
        quad.Vertexes.Add(new float[] { w, w, 0 });
        quad.Vertexes.Add(new float[] { -w, w, 0 });
        quad.Vertexes.Add(new float[] { -w, -w, 0 });
        quad.Vertexes.Add(new float[] { w, -w, 0 });
        Primitive quadPrimitive = new Primitive();
        Material quadMat = new Material("texture sample", Color.White, 1.0f, "textureTest.png", false);
        quad.Materials.Add(quadMat);
		// The primitive refers to its material by index in the mesh's list, so the material has to
		// be added first.
		quadPrimitive.material = quad.Materials.IndexOf(quadMat);
		quadPrimitive.vertexIndex = new int[] {0,1,2,3};
        // Maps each corner to the matching image corner: (1,1) at the top right and (0,0) at the
        // bottom left.
        quadPrimitive.uv = new float[][]
        {
            new float[]{1, 1},
            new float[]{0, 1},
            new float[]{0, 0},
            new float[]{1, 0}
        };
		quad.Primitives.Add(quadPrimitive);

		quad.GenNormals();
		quad.CreateBackFace();


		GL.ClearColor(clearColor[0], clearColor[1], clearColor[2], clearColor[3]);
		GL.Enable(EnableCap.DepthTest);
		GL.DepthFunc(DepthFunction.Lequal);
		// Asks for perspective-correct interpolation of texture coordinates and colours.
		GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);
		GL.Enable(EnableCap.CullFace);
		GL.CullFace(CullFaceMode.Back);
		GL.Enable(EnableCap.Blend);
		GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
		GL.LightModel(LightModelParameter.LightModelLocalViewer, 1);
		
		SetProjection();
	}
	
	protected override void OnPreRemovedFromRenderingControl(EventArgs e)
	{
        quad.Dispose();
	}
	
	
	/// <summary>
	/// Called only at setup and from OnClientSizeChanged, since nothing else here changes the
	/// projection matrix.
	/// </summary>
	public void SetProjection()
	{
		GL.MatrixMode(MatrixMode.Projection);
		GL.LoadIdentity();

		GL.Viewport(0, 0, this.RenderingControl.ClientRectangle.Width, this.RenderingControl.ClientRectangle.Height);
		
		cam.SetAspect(this.RenderingControl.ClientSize);
		cam.ApplyProjection();
	}
	
	protected override void RenderScene()
	{
		GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

		GL.MatrixMode(MatrixMode.Modelview);
		GL.LoadIdentity();
		cam.ApplyView();

        GL.Enable(EnableCap.Lighting);
        light0.ON();
		
        quad.Draw(renderingParams);

        GL.Finish();
	}


    public override void OnClientSizeChanged()
    {
		SetProjection();
    }
	
	
	Point lastPos = new Point();
	public override void OnMouseDown(MouseEventArgs e)
	{
		lastPos = e.Location;
	}

	public override void OnMouseMove(MouseEventArgs e)
	{
		int dx = e.X - lastPos.X;
		// Y is inverted so an upward drag gives a positive dy. Left pans by 0.002 per pixel times
		// the distance to the centre, right rotates, middle zooms and both buttons together move
		// the camera.
		int dy = lastPos.Y - e.Y;

		switch (e.Button)
		{
			case MouseButtons.Left://パン
				{
					float d = cam.GetDistanceFromCenter();
					cam.TranslateOnViewWithCenter(d * 0.002f * dx, d * 0.002f * dy, 0);
				}
				this.RenderingControl.Invalidate();
				break;

			case MouseButtons.Right://回転
				if (dx != 0)
					cam.RotateH(dx);
				if (dy != 0)
					cam.RotateV(dy);

				this.RenderingControl.Invalidate();
				break;

			case MouseButtons.Middle://ズーム
				cam.Zoom(1 + dy * 0.005f);

				this.RenderingControl.Invalidate();
				break;

			case MouseButtons.Left | MouseButtons.Right:
				//カメラ移動
				{
					float d = cam.GetDistanceFromCenter();
					cam.TranslateOnViewWithCenter(d * 0.004f * dx, 0, d * 0.004f * dy);
				}
				this.RenderingControl.Invalidate();
				break;
		}

		lastPos = e.Location;
	}

	public override void OnMouseWheel(MouseEventArgs e)
	{
		base.OnMouseWheel(e);

		// A wheel delta of 120 zooms by 1.1, and -120 by 0.9.
		cam.Zoom(1 + e.Delta / 120.0f * 0.1f);
		this.RenderingControl.Invalidate();
	}

}
