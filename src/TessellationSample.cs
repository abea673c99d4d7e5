/*
 * A scene that tessellates three nested outlines into one lit mesh and lets the mouse steer the
 * camera around it. When the scene is attached to the rendering control, it builds the camera,
 * light and mesh, sets fixed GL state and then the projection. RenderScene redraws from that
 * state, and a resize recomputes the projection. Mouse handlers change the camera and invalidate
 * the control to force a redraw, and they share lastPos to turn successive positions into drag
 * deltas.
 */
#region using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using GLSharp;
using OpenTK.Graphics.OpenGL;

#endregion

public class TessellationSample : Scene {
	private Camera cam;
	private Light light0;
	private EmptyRenderingParams renderingParams;
	private Mesh tessellatedMesh;
	private float[] clearColor = { 0.1f, 0.2f, 0.3f, 0.0f };
	private System.Drawing.Point lastPos = new System.Drawing.Point(0, 0);

	public TessellationSample() : base(new ImmediateFrameController()) {
	}

	protected override void OnSetToRenderingControl(EventArgs e) {
		// The context must be current before any GL call below.
		Context.MakeCurrent();
		renderingParams = new EmptyRenderingParams();
		cam = new Camera(0, 0, 50, 0, 0, 0, 0, 1, 0);
		cam.orthoHeight = 20;
		cam.SetFovyFromOrthoHeight();
		light0 = new Light(LightName.Light0, LightType.Directional, 0, 0, 7, -0.3f, -0.3f, -1);
		tessellatedMesh = GenTessTestMesh(8, 7, new Material("sample", Color.Blue, 1));
		GL.ClearColor(clearColor[0], clearColor[1], clearColor[2], clearColor[3]);
		GL.Enable(EnableCap.DepthTest);
		GL.DepthFunc(DepthFunction.Lequal);
		GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);
		GL.Enable(EnableCap.CullFace);
		GL.CullFace(CullFaceMode.Back);
		GL.Enable(EnableCap.Blend);
		GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
		GL.LightModel(LightModelParameter.LightModelLocalViewer, 1);
		// This runs last because it needs cam and the control size.
		SetProjection();
	}

	protected override void OnPreRemovedFromRenderingControl(EventArgs e) {
	}


	public void SetProjection() {
		GL.MatrixMode(MatrixMode.Projection);
		GL.LoadIdentity();
		GL.Viewport(0, 0, RenderingControl.ClientRectangle.Width, RenderingControl.ClientRectangle.Height);
		cam.SetAspect(RenderingControl.ClientSize);
		cam.ApplyProjection();
	}

	protected override void RenderScene() {
		GL.Clear(ClearBufferMask.ColorBufferBit|ClearBufferMask.DepthBufferBit);
		GL.MatrixMode(MatrixMode.Modelview);
		GL.LoadIdentity();
		cam.ApplyView();

		GL.Enable(EnableCap.Lighting);
		light0.ON();

		tessellatedMesh.Draw(renderingParams);

		GL.Finish();
	}

	public override void OnClientSizeChanged() {
		SetProjection();
	}

	public override void OnMouseDown(MouseEventArgs e) {
		lastPos = e.Location;
	}

	public override void OnMouseMove(MouseEventArgs e) {
		float dx = e.X-lastPos.X;
		// Screen Y grows downward, so the sign is flipped to make an upward drag positive.
		float dy = lastPos.Y-e.Y;
		switch (e.Button) {
			case MouseButtons.Left: {
				float dist = cam.GetDistanceFromCenter();
				// The pan scales with distance, so with dist 50 and dx 10 the camera moves 1 unit.
				cam.TranslateOnViewWithCenter(dist*0.002f*dx, dist*0.002f*dy, 0);
				RenderingControl.Invalidate();
				break;
			}
			case MouseButtons.Right: {
				if (dx != 0) {
					cam.RotateH(dx);
				}
				if (dy != 0) {
					cam.RotateV(dy);
				}
				RenderingControl.Invalidate();
				break;
			}
			case MouseButtons.Middle: {
				cam.Zoom(1+dy*0.005f);
				RenderingControl.Invalidate();
				break;
			}
			// With both buttons held, vertical drag moves along the view depth instead of up and
			// down.
			case MouseButtons.Left|MouseButtons.Right: {
				float dist = cam.GetDistanceFromCenter();
				cam.TranslateOnViewWithCenter(dist*0.004f*dx, 0, dist*0.004f*dy);
				RenderingControl.Invalidate();
				break;
			}
		}
		// This is updated on every move, even with no button held, so the next drag starts from
		// here.
		lastPos = e.Location;
	}

	public override void OnMouseWheel(MouseEventArgs e) {
		base.OnMouseWheel(e);
		// One wheel notch (Delta 120) gives a factor of 1.1, and -120 gives 0.9.
		cam.Zoom(1+(e.Delta/120f*0.1f));
		RenderingControl.Invalidate();
	}

	Mesh GenTessTestMesh(int n, double radius, Material material) {
		// A star needs at least three points.
		if (n <= 2) {
			n = 3;
		}
		double z = radius*0;
		Contour white = new Contour();
		{
			double hs = radius*1;
			white.vertexes.Add(new double[]{hs,hs,0});
			white.vertexes.Add(new double[]{-hs,hs,0});
			white.vertexes.Add(new double[]{-hs,-hs,0});
			white.vertexes.Add(new double[]{hs,-hs,0});
		}
		Contour red = new Contour();
		{
			// The red star alternates between the full radius and 0.3 of it, stepping clockwise by
			// pi/n, which gives 2n vertices.
			double alpha = 2*Math.PI;
			double beta = Math.PI/n;
			double r2 = radius*0.3;
			for (int i = 0; i < n; ++i) {
				red.vertexes.Add(new double[]{radius*Math.Cos(alpha),radius*Math.Sin(alpha),0});
				alpha -= beta;
				red.vertexes.Add(new double[]{r2*Math.Cos(alpha),r2*Math.Sin(alpha),z});
				alpha -= beta;
			}
		}
		Contour blue = new Contour();
		{
			// The blue ring has n vertices at 0.6 of the radius, stepping counterclockwise by
			// 2pi/n.
			double alphaBlue = 0;
			double beta = Math.PI/n;
			double r3 = radius*0.6;
			for (int i = 0; i < n; ++i) {
				blue.vertexes.Add(new double[]{r3*Math.Cos(alphaBlue),r3*Math.Sin(alphaBlue),z});
				alphaBlue += beta*2;
			}
		}
		Contour[] contours = { white, red, blue };
		// With odd winding, only regions enclosed by an odd number of contours are filled, and the
		// normal faces +z.
		Mesh mesh = Tessellator.Tessellate(contours, TessWinding.TessWindingOdd, new float[]{0, 0, 1}, material, null);
		mesh.CreateBackFace();
		return mesh;
	}
}
