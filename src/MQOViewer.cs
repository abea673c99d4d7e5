/*
 * Sets up a model viewer when the scene is attached to its control. It builds a default camera, a
 * light and rendering parameters, asks for a .mqo file, and on OK loads the model and re-frames
 * the camera on its bounding box. Then it sets the GL state that every frame relies on. Each frame
 * draws the model, if one was loaded, under the directional light. Mouse drags pan, orbit or dolly
 * the camera, and the wheel zooms. The model is disposed when the scene is taken off the control.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using GLSharp;
using OpenTK.Graphics.OpenGL;

/// <summary>
/// Scene that asks for a Metasequoia (.mqo) file when it is set and shows the model with the
/// camera framed on it; a cancelled dialog leaves an empty view.
/// </summary>
public class MQOViewer : Scene
{
	Camera cam;
	Light light0;
	EmptyRenderingParams renderingParams;

	MeshModel model;

	float[] clearColor = new float[4]{0.1f, 0.2f, 0.3f, 0.0f};

	Point lastPos = new Point();

	public MQOViewer()
		: base(new ImmediateFrameController())
	{
	}

	protected override void OnSetToRenderingControl(EventArgs e)
	{
		renderingParams = new EmptyRenderingParams();
		// Default view, 50 units up +z looking at the origin. It stays in use when the dialog is
		// cancelled, and SetProjection and RenderScene dereference cam, so it has to exist before
		// them.
		cam = new Camera(0,0,50, 0,0,0, 0,1,0);
		light0 = new Light(LightName.Light0, LightType.Directional, 0,0,7, -0.3f,-0.3f,-1);

		OpenFileDialog ofd = new OpenFileDialog();
		ofd.Title = "MQOファイルを開く";
		ofd.Filter = "Metasequoia (*.mqo)|*.mqo";
		if (ofd.ShowDialog() == DialogResult.OK)
		{
			Context.MakeCurrent();
			model = new MeshModel(ofd.FileName, Path.GetFileName(ofd.FileName), 1, true, new MQOLoadingParams());

			// The camera looks at the centre of the model's box from twice the box's size away.
			AABB box = model.AABB;
			// Size is the largest extent of the box. For example, a box from (0,0,-4) to (2,2,0)
			// gives 4, so the camera sits 8 units in front of the centre (1,1,-2). A flat or
			// single-point model gives 0, which becomes 1 so that near, far and the field of view
			// stay non-zero.
			float size = Math.Max(box.max[0] - box.min[0], Math.Max(box.max[1] - box.min[1], box.max[2] - box.min[2]));
			if (size <= 0)
				size = 1;
			float[] c = box.center;
			cam = new Camera(c[0], c[1], c[2] + size * 2, c[0], c[1], c[2], 0,1,0);
			// Near and far scale with the model, so a size of 4 gives 0.04 to 400.
			cam.zNear = size * 0.01;
			cam.zFar = size * 100;
			// As the camera tests check for SetFovyFromOrthoHeight, this height fits the view at
			// the distance of the centre, which leaves a margin of a quarter of the size above and
			// below.
			cam.SetFovyFromOrthoHeight(size * 1.5);
		}
		ofd.Dispose();

		// Made current again for the state calls below, whichever branch ran.
		Context.MakeCurrent();

		//	clear color
		GL.ClearColor(clearColor[0], clearColor[1], clearColor[2], clearColor[3]);

		//	depth
		GL.Enable(EnableCap.DepthTest);
		// Lequal lets a fragment at exactly the stored depth still draw.
		GL.DepthFunc(DepthFunction.Lequal);
		GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);

		//	culling
		GL.Enable(EnableCap.CullFace);
		GL.CullFace(CullFaceMode.Back);

		//	alpha
		GL.Enable(EnableCap.Blend);
		GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

		// Specular highlights are computed from the real eye position, not from a viewer at
		// infinity.
		GL.LightModel(LightModelParameter.LightModelLocalViewer, 1);

		// Set once here, because OnClientSizeChanged runs only after a later resize.
		SetProjection();
	}

	protected override void OnPreRemovedFromRenderingControl(EventArgs e)
	{
		// Model is null when the dialog was cancelled.
		if (model != null)
		{
			Context.MakeCurrent();
			model.Dispose();
		}
	}

	public void SetProjection()
	{
		//	projection
		GL.MatrixMode(MatrixMode.Projection);
		GL.LoadIdentity();

		// Each call starts from the identity matrix and fits both the viewport and the aspect to
		// the current client area.
		GL.Viewport(0,0,RenderingControl.ClientRectangle.Width,RenderingControl.ClientRectangle.Height);

		//	aspect
		cam.SetAspect(RenderingControl.ClientSize);

		//	apply
		cam.ApplyProjection();
	}

	protected override void RenderScene()
	{
		//	clear buffers
		GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

		//	modelview
		GL.MatrixMode(MatrixMode.Modelview);
		GL.LoadIdentity();

		// The view is applied before light0 is switched on, so GL transforms the light's position
		// by the camera and it stays fixed in the world.
		cam.ApplyView();

		//	set lights
		GL.Enable(EnableCap.Lighting);
		light0.ON();

		//	draw
		if (model != null)
			model.DrawScene(renderingParams);

		// Blocks until GL has finished, so the frame is complete when RenderScene returns.
		GL.Finish();
	}

	public override void OnClientSizeChanged()
	{
		SetProjection();
	}

	public override void OnMouseDown(MouseEventArgs e)
	{
		lastPos = e.Location;
	}

	public override void OnMouseMove(MouseEventArgs e)
	{
		// Screen Y grows downward, so rotV is positive for an upward drag. A move from (100,100)
		// to (130,80) gives rotH 30 and rotV 20.
		float rotH = e.X - lastPos.X;
		float rotV = lastPos.Y - e.Y;

		switch(e.Button)
		{
			case MouseButtons.Left:
				// The pan is scaled by the distance to the centre, so it keeps pace with the zoom.
				// At distance 50, a 30 px drag moves 3 units.
				float d = cam.GetDistanceFromCenter();
				cam.TranslateOnViewWithCenter(d * 0.002f * rotH, d * 0.002f * rotV, 0);
				RenderingControl.Invalidate();
				break;
			case MouseButtons.Right:
				if(rotH != 0)
					cam.RotateH(rotH);
				if(rotV != 0)
					cam.RotateV(rotV);
				RenderingControl.Invalidate();
				break;
			case MouseButtons.Middle:
				// An upward drag of 20 px gives a factor of 1.1. In the camera tests, Zoom(2)
				// halves the distance.
				cam.Zoom(1.0f + (rotV * 0.005f));
				RenderingControl.Invalidate();
				break;
			case MouseButtons.Left | MouseButtons.Right:
				float dist = cam.GetDistanceFromCenter();
				// With both buttons, vertical motion moves along the view axis instead of up and
				// down.
				cam.TranslateOnViewWithCenter(dist * 0.004f * rotH, 0,  dist * 0.004f * rotV);
				RenderingControl.Invalidate();
				break;
			default:break;
		}

		// Updated on every move, so each event applies only the change since the previous one.
		lastPos = e.Location;
	}

	public override void OnMouseWheel(MouseEventArgs e)
	{
		base.OnMouseWheel(e);

		// One wheel notch (Delta 120) gives 1.1, and a notch the other way gives 0.9.
		cam.Zoom(1.0f + ((e.Delta / 120f) * 0.1f));
		RenderingControl.Invalidate();
	}
}
