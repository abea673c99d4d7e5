/*
 * Shows the current date and time as extruded 3D text that tumbles continuously, with the same
 * mouse camera controls as the quadrics scene. The scene paces redraws through an FpsController at
 * 60 frames per second, which is started when the scene is attached to the control and stopped
 * when it is removed. Each frame, RenderScene derives a phase from the frame time, turns it into a
 * heading/pitch/bank rotation for the nested TextClock model, and calls its DrawScene. TextClock
 * rebuilds its label from the clock on each Draw and recentres it on its bounding box. It owns the
 * glyph dictionary and disposes of it with itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using GLSharp;
using OpenTK.Graphics.OpenGL;

public class TextClockScene:GLSharp.Scene
{
	Camera cam;
	Light light0;
	EmptyRenderingParams renderingParams;

	/// <summary>
	/// The colour is left at zeros, so the screen clears to transparent black.
	/// </summary>
	float[] clearColor = new float[4];
	
	TextClock textClock;
	FpsController fpsController;

	/// <summary>
	/// This is the length of one full animation cycle.
	/// </summary>
	double period = 10*1000; // miliseconds
	
	Point lastPos = new Point();

	public TextClockScene() : base()
	{
		fpsController = new FpsController();
		fpsController.Fps = 60;
		// This replaces the default frame controller, so frames are paced by the FPS controller.
		FrameController = fpsController;
	}

	protected override void OnSetToRenderingControl(EventArgs e)
	{
		// The context must be current before the glyph dictionary is built from its device context
		// and before any GL state is set.
		Context.MakeCurrent();

		renderingParams = new EmptyRenderingParams();
		cam = new Camera(0,0,50, 0,0,0, 0,1,0);
		cam.orthoHeight = 20;
		cam.SetFovyFromOrthoHeight();
		
		//	lights
		light0 = new Light(LightName.Light0, LightType.SpotLight, 0,0,7, -0.3f,-0.3f,-1);
		
		//	clock
		this.textClock = new TextClock(this.RenderingControl.Font, 3, 1, new PolygonGlyphDictionary(this.Context.HDC, OutlineFontFormat.PolygonGLYPHMETRICS), new Material("Clock", Color.White, 1, 0.1f, 0.2f, 1, 0, 20));
		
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
		GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

		GL.LightModel(LightModelParameter.LightModelLocalViewer, 1);
		
		SetProjection();

		//	start FPS
		fpsController.StartAsync();
	}
	
	public void SetProjection()
	{
		//	projection
		GL.MatrixMode(MatrixMode.Projection);
		GL.LoadIdentity();
		
		GL.Viewport(0,0,RenderingControl.ClientRectangle.Width,RenderingControl.ClientRectangle.Height);
		
		//	aspect
		cam.SetAspect(RenderingControl.ClientSize);
		
		//	apply
		cam.ApplyProjection();
	}
	
	protected override void OnPreRemovedFromRenderingControl(EventArgs e)
	{
		//	stop FPS
		fpsController.StopAsync();
		//	dispose element
		this.textClock.Dispose();
	}
	
	protected override void RenderScene()
	{
		// The phase lies in [0,1): at a frame time of 12500 with a period of 10000, time is 0.25.
		float time = (float)((fpsController.CurrentFrameTime % this.period) / this.period);
		
		//	clear buffers
		GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
		
		//	modelview
		GL.MatrixMode(MatrixMode.Modelview);
		GL.LoadIdentity();
		
		cam.ApplyView();
		
		//	set lights
		GL.Enable(EnableCap.Lighting);
		light0.ON();
		
		//	rotate
		float rotH = 30 * (float)Math.Cos(time*3*Math.PI*2);
		float rotP = time * 360;
		float rotB = 30 * (float)Math.Sin(time*2*Math.PI*2);
		// The whole rotation is assigned each frame, so it does not build up from frame to frame.
		this.textClock.Position.RotationMatrixWorld = Matrix.GetRotationHPB(rotH, rotP, rotB);
		
		//	draw
		this.textClock.DrawScene(this.renderingParams);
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
		// Screen y grows downward, so an upward drag gives a positive rotV.
		float rotV = lastPos.Y - e.Y;
		
		switch(e.Button)
		{
			case MouseButtons.Left:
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
				cam.Zoom(1.0f + (rotV * 0.005f));
				RenderingControl.Invalidate();
				break;
			case MouseButtons.Left | MouseButtons.Right:
				float dist = cam.GetDistanceFromCenter();
				cam.TranslateOnViewWithCenter(dist * 0.004f * rotH, 0,  dist * 0.004f * rotV);
				RenderingControl.Invalidate();
				break;
			default:break;
			
		}
		
		// lastPos is updated on every move, so the next drag starts from the current position.
		lastPos = e.Location;
	}
	
	public override void OnMouseWheel(MouseEventArgs e)
	{
		base.OnMouseWheel(e);
		
		// One wheel notch (Delta 120) zooms by a factor of 1.1.
		cam.Zoom(1.0f + ((e.Delta / 120f) * 0.1f));
		RenderingControl.Invalidate();
	}

	/// <summary>
	/// A model whose geometry is a two-line text label, regenerated from the system clock each time
	/// it draws.
	/// </summary>
	public class TextClock : Model
	{
		private Material material;
		
		private PolygonGlyphDictionary dictionary;
		public PolygonGlyphDictionary Dictionary
		{
			get{return dictionary;}
			set{dictionary = value;}
		}

		public Font font;

		PolygonTextLabel textLabel = new PolygonTextLabel(TextLayout.SingleLine, 0, 0);
		public float textSize = 1; // Units
		public float textExtrusion = 1;
		
		AABB aabb = new AABB();
		
		public TextClock(Font font, float size, float extrusion, PolygonGlyphDictionary dictionary, Material material)
		{
			this.font = font;
			this.textSize = size;
			this.textExtrusion = extrusion;
			this.dictionary = dictionary;
			this.material = material;
			
			Name = "Text Clock";
			Lighting = true;
			// Draw rebuilds the label on every call, so display-list caching is turned off.
			DisplayListEnabled = false;
		}
		
		public override void Draw(IRenderingParams renderingParams)
		{
			// The text and position are refreshed before drawing so the label shows the current
			// second.
			SetCurrentTime();
			this.material.Apply(true);
			this.textLabel.Draw();
		}

		private void SetCurrentTime()
		{
			this.textLabel.ClearText();
			this.textLabel.AddText(DateTime.Now.ToShortDateString(), this.font, this.textSize, this.textExtrusion, this.dictionary);
			// The newline splits the date and the time onto two lines when the text is laid out.
			this.textLabel.AddText("\n", this.font, this.textSize, this.textExtrusion, this.dictionary);
			this.textLabel.AddText(DateTime.Now.ToLongTimeString(), this.font, this.textSize, this.textExtrusion, this.dictionary);
			// Layout must run before GetAABB so the bounding box matches the new text.
			this.textLabel.LayOutText();
			
			aabb = this.textLabel.GetAABB();
			
			// This moves the box centre to the local origin, so the rotation pivots about the
			// middle of the text: a centre of (4,1,0.5) gives a position of (-4,-1,-0.5).
			Position.PositionLocal = Vector.GetScaled(aabb.center, -1);
		}

		public override void Draw2D(IRenderingParams renderingParams)
		{
		}

		public override AABB AABB
		{
			// This returns the box from the latest Draw; before the first Draw it is a newly
			// constructed AABB.
			get {return aabb;}
		}
		
		public override bool Selectable
		{
			get{return true;}
		}
		
		public override void Dispose()
		{
			base.Dispose();
			
			// The clock owns the dictionary passed to its constructor and disposes of it along
			// with itself.
			this.dictionary.Dispose();
		}
	}
}
