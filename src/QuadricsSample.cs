/*
 * Draws four lit, colour-coded quadric shapes (a sphere, a cylinder, a disc and a partial disc)
 * and lets the mouse pan, orbit and zoom the camera. When the scene is attached to its control, it
 * makes the GL context current, sets fixed GL state and the projection, and compiles each shape
 * once into a display list. RenderScene then replays those lists at fixed offsets, and the lists
 * are freed when the scene is detached. Resizing rebuilds the projection through SetProjection,
 * and the mouse handlers share lastPos so each move is measured from the previous event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using GLSharp;
using OpenTK.Graphics.OpenGL;

public class QuadricsSample:Scene
{
	Camera cam;

	Light light0;

	EmptyRenderingParams renderingParams;

	float[] clearColor = new float[4]{0.1f, 0.2f, 0.3f, 0.0f};

	float[] spherePos;
	DisplayList drawSphere;

	float[] cylinderPos;
	float[] cylinderRot;
	DisplayList drawCylinder;

	float[] discPos;
	DisplayList drawDisc;

	float[] partialDiscPos;
	DisplayList drawPartialDisc;

	Material material;

	Point lastPos = new Point();

	public QuadricsSample()
		: base(new ImmediateFrameController())
	{
	}
	
	protected override void OnSetToRenderingControl(EventArgs e)
	{
		// GL calls act on the current context, so it must be made current before any state is set
		// or any list is created.
		Context.MakeCurrent();

		renderingParams = new EmptyRenderingParams();
		cam = new Camera(0,0,80, 0,0,0, 0,1,0);
		cam.zFar = 500;
		cam.orthoHeight = 25;
		cam.SetFovyFromOrthoHeight();

		//	lights
		light0 = new Light(LightName.Light0, LightType.SpotLight, 0,0,7, -0.3f,-0.3f,-1);
		
		//	clear color
		GL.ClearColor(clearColor[0], clearColor[1], clearColor[2], clearColor[3]);
		
		//	depth
		GL.Enable(EnableCap.DepthTest);
		GL.DepthFunc(DepthFunction.Lequal);
		GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);
		
		//	culling
		GL.Enable(EnableCap.CullFace);
		GL.CullFace(CullFaceMode.Back);
		
		//	alpha
		GL.Enable(EnableCap.Blend);
		// This is standard alpha blending: the result is source alpha times the new colour plus
		// one minus source alpha times the stored colour.
		GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

		// With a local viewer, specular terms use the direction to the eye position rather than a
		// fixed direction along -z.
		GL.LightModel(LightModelParameter.LightModelLocalViewer, 1);
		
		// This needs cam, so it must come after the camera is built.
		SetProjection();

		//	prepare display lists
		QuadricObject quadric = new QuadricObject();
		quadric.DrawStyle = QuadricDrawStyle.Fill;
		quadric.Normal = QuadricNormal.Smooth;
		
		//	sphere
		spherePos = new float[3]{-5, 5, 0};
		Sphere sphere = new Sphere(quadric, 5, 8,8);
		
		drawSphere = new DisplayList("Sphere.Draw");
		// Compile records the quadric's GL commands into the list without drawing them now.
		drawSphere.NewList(ListMode.Compile);
		sphere.Draw();
		drawSphere.EndList();
		
		//	cylinder
		cylinderPos = new float[]{-5, -10, 0};
		// These are the angle and then the axis for GL.Rotate: -90 degrees about the x axis.
		cylinderRot = new float[]{-90, 1, 0,0};
		Cylinder cylinder = new Cylinder(quadric, 5,1, 10,8,1);

		drawCylinder = new DisplayList("Cylinder.Draw");
		drawCylinder.NewList(ListMode.Compile);
		cylinder.Draw();
		drawCylinder.EndList();

		//	disc
		discPos = new float[]{5, 0, 0};
		Disc disc = new Disc(quadric, 1, 6, 8, 2);
		
		drawDisc = new DisplayList("Disc.Draw");
		drawDisc.NewList(ListMode.Compile);
		disc.Draw();
		drawDisc.EndList();

		//	partialdisc
		partialDiscPos = new float[]{5, 0, 1};
		PartialDisc partialDisc = new PartialDisc(quadric, 2, 5, 0, 240, 8, 1);
		
		drawPartialDisc = new DisplayList("PartialDisc.Draw");
		drawPartialDisc.NewList(ListMode.Compile);
		partialDisc.Draw();
		drawPartialDisc.EndList();

		// The compiled lists already hold the recorded commands, so the quadric object is no
		// longer needed once all four lists are built.
		quadric.Delete();
		
		//	set material
		material = new Material("sample", 0, 0.2f, 1, 1);
	}
	
	protected override void OnPreRemovedFromRenderingControl(EventArgs e)
	{
		// These free the lists compiled when the scene was attached.
		drawSphere.Dispose();
		drawCylinder.Dispose();
		drawDisc.Dispose();
		drawPartialDisc.Dispose();
	}
	
	public void SetProjection()
	{
		//	projection
		GL.MatrixMode(MatrixMode.Projection);
		// The matrix is reset before ApplyProjection so the new projection replaces the previous
		// one instead of being multiplied onto it.
		GL.LoadIdentity();
		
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
		
		cam.ApplyView();
		
		//	set lights
		GL.Enable(EnableCap.Lighting);
		light0.ON();
		
		//	set material
		this.material.Apply();

		// With colour material on, each GL.Color3 below sets the ambient and diffuse colour of the
		// next shape: a green sphere, a blue cylinder, a red disc and a yellow partial disc.
		GL.Enable(EnableCap.ColorMaterial);
		GL.ColorMaterial(MaterialFace.FrontAndBack, ColorMaterialParameter.AmbientAndDiffuse);
		
		//	sphere ---------
		float[] pos = this.spherePos;
		GL.Color3(0f,1f,0f);
		// Push and pop keep each translation local to one shape, so the offsets do not add up.
		GL.PushMatrix();
		GL.Translate(pos[0],pos[1],pos[2]);
		this.drawSphere.CallList();
		GL.PopMatrix();
		
		//	cylinder ---------
		pos = cylinderPos;
		float[] rot = cylinderRot;
		GL.Color3(0f,0f,1f);
		GL.PushMatrix();
		GL.Translate(pos[0],pos[1],pos[2]);
		GL.Rotate(rot[0], rot[1], rot[2], rot[3]);
		this.drawCylinder.CallList();
		GL.PopMatrix();

		//	disc ---------
		pos = this.discPos;
		GL.Color3(1f,0f,0f);
		GL.PushMatrix();
		GL.Translate(pos[0],pos[1],pos[2]);
		this.drawDisc.CallList();
		GL.PopMatrix();

		//	partialdisc ---------
		pos = this.partialDiscPos;
		GL.Color3(1f,1f,0f);
		GL.PushMatrix();
		GL.Translate(pos[0],pos[1],pos[2]);
		this.drawPartialDisc.CallList();
		GL.PopMatrix();
		
		// Colour material is turned off again so later material settings are not overridden by the
		// current colour.
		GL.Disable(EnableCap.ColorMaterial);
		
		// Only the next error flag is read, and a pending GL error becomes a GLException.
		ErrorCode ec = GL.GetError();
		if(ec != ErrorCode.NoError)
			throw new GLException(ec);
		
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
		float rotH = e.X - lastPos.X;
		// Screen y grows downward, so the y difference is reversed: dragging from (100,100) to
		// (110,95) gives rotH 10 and rotV 5.
		float rotV = lastPos.Y - e.Y;
		
		switch(e.Button)
		{
			case MouseButtons.Left:
				float d = cam.GetDistanceFromCenter();
				// Panning scales with distance from the centre: at distance 80, a 10 pixel drag
				// moves 80*0.002*10 = 1.6 units.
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
				// A rotV of 5 gives a zoom factor of 1.025.
				cam.Zoom(1.0f + (rotV * 0.005f));
				RenderingControl.Invalidate();
				break;
			// This case matches only while both buttons are held, and the vertical drag moves
			// along the third axis instead of the second.
			case MouseButtons.Left | MouseButtons.Right:
				float dist = cam.GetDistanceFromCenter();
				cam.TranslateOnViewWithCenter(dist * 0.004f * rotH, 0,  dist * 0.004f * rotV);
				RenderingControl.Invalidate();
				break;
			default:break;
			
		}
		
		// lastPos is updated on every move, even with no button held, so the next drag starts from
		// the current position.
		lastPos = e.Location;
	}
	
	public override void OnMouseWheel(MouseEventArgs e)
	{
		base.OnMouseWheel(e);
		
		// One wheel notch (Delta 120) gives a factor of 1.1, and a notch the other way gives 0.9.
		this.cam.Zoom(1.0f + ((e.Delta / 120f) * 0.1f));
		this.RenderingControl.Invalidate();
	}
}
