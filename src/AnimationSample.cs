/*
 * Shows an animated mesh model with a frame-rate overlay in an OpenGL scene. The constructor
 * installs a 60 fps frame controller. Attaching to a rendering control creates the camera, light,
 * model and bitmap font and sets the fixed GL state, and removal disposes them with the context
 * current. The nested model class is registered as a background task of that controller and sets
 * its world rotation from the time it is given. Each RenderScene call redraws the model, then
 * writes FPS, VSync and CPU lines plus a bar in window space. Space starts or stops the
 * controller, and mouse input moves the camera.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;

using System.Windows;
using System.Windows.Forms;
using System.Drawing;

using GLSharp;

public class AnimationSample : Scene
{
	Camera cam;
	Light light0;
	AnimationTestObject model;

	EmptyRenderingParams renderingParams;

    BitmapGlyphDictionary glyphDict;

    BitmapGlyphFont textFont;
    Material textMat = new Material("text", Color.White, 1.0f);

	float[] clearColor = { 0.1f, 0.2f, 0.3f, 1.0f };

    FpsController fpsController;


    /// <summary>
    /// Frames are paced by this controller at 60 fps with Precise accuracy; SwitchRotationAnimation
    /// later changes the accuracy each time the loop is stopped.
    /// </summary>
    public AnimationSample()
    {
        this.fpsController = new FpsController();
        this.fpsController.Fps = 60;
        this.fpsController.Accuracy = FpstAccuracy.Precise;
        this.FrameController = this.fpsController;
    
    
    }

	
	protected override void OnSetToRenderingControl(EventArgs e)
	{
		// GL objects created below belong to whichever context is current, so this must come
		// first.
		this.Context.MakeCurrent();

		// Eye at (0,0,5) looking at the origin with +Y up.
		cam = new Camera(0, 0, 5, 0, 0, 0, 0, 1, 0);
		cam.ProjectionMode = ProjectionMode.Perspective;
		cam.fovy = 60;
		cam.zFar = 50;
		cam.zNear = 0.01;
		light0 = new Light(LightName.Light0, LightType.Ambient, 0, 0, 7, -0.3f, -0.3f, -1);

		renderingParams = new EmptyRenderingParams();

		//	Initialize Model
		model = new AnimationTestObject(Application.StartupPath + "\\リュウキュウベニイトトンボ.mqo", "イトトンボ", 0.005f, true, true);
		// Registered with the frame controller so its IFrameTask.Execute can update the model's
		// rotation between frames.
		fpsController.BackgroundTasks.Add(model);

        //	Initialize glyph
        glyphDict = new BitmapGlyphDictionary(Context.HDC);

        textFont = new BitmapGlyphFont(new Font(RenderingControl.Font.FontFamily, 12), AntiAliasFormat.ClearType, Color.White);

		//	GL
		GL.ClearColor(clearColor[0], clearColor[1], clearColor[2], clearColor[3]);
		GL.Enable(EnableCap.DepthTest);
		GL.DepthFunc(DepthFunction.Lequal);
		GL.Enable(EnableCap.CullFace);
		GL.CullFace(CullFaceMode.Back);
		GL.Enable(EnableCap.Blend);
		// Standard alpha blending: the source is weighted by its alpha and the destination by one
		// minus that alpha.
		GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
		GL.LightModel(LightModelParameter.LightModelLocalViewer, 1);

		SetProjection();
	}

	/// <summary>
	/// Resets the projection, sizes the viewport to the whole client area and lets the camera
	/// rebuild its matrix for the current aspect; the matrix mode is left on Projection, so callers
	/// switch to Modelview before drawing.
	/// </summary>
	public void SetProjection()
	{
		GL.MatrixMode(MatrixMode.Projection);
		GL.LoadIdentity();

		GL.Viewport(0, 0, this.RenderingControl.ClientRectangle.Width, this.RenderingControl.ClientRectangle.Height);

		cam.SetAspect(this.RenderingControl.ClientSize);
		cam.ApplyProjection();
	}

    protected override void OnPreRemovedFromRenderingControl(EventArgs e)
	{
		// Disposal releases GL resources, so the context must be current first; the font's GDI
		// font is released separately from the glyph dictionary.
		this.Context.MakeCurrent();

		model.Dispose();
		glyphDict.Dispose();
		textFont.font.Dispose();
	}

	protected override void RenderScene()
	{
		GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

		// Reapplied every frame because the text fallback path below loads identity into the
		// projection matrix.
		SetProjection();

		GL.MatrixMode(MatrixMode.Modelview);
		GL.LoadIdentity();
		cam.ApplyView();

        GL.Enable(EnableCap.Lighting);
        light0.ON();

		//	描画
		model.DrawScene(renderingParams);

		//	エラー確認
		ErrorCode ec = GL.GetError();
		// Any GL error raised while drawing the model surfaces as an exception carrying the error
		// code name.
		if (ec != ErrorCode.NoError)
		{
			throw new Exception(ec.ToString());
		}

        // Texture and lighting are turned off so the bitmap text takes its colour from textMat
        // instead of being lit or textured.
        GL.Disable(EnableCap.Texture2D);
        GL.Disable(EnableCap.Lighting);


        textMat.Apply();
        // Places the raster position 10 px right of and 60 px up from the window's lower-left
        // corner.
        if (Context.SupportsExtension("GL_ARB_window_pos"))
        {
            GL.WindowPos2(10.0f, 60.0f);
        }
        else
        {
            // With identity matrices, (-1,-1) is the viewport's lower-left corner, and a zero-size
            // GL.Bitmap draws nothing but moves the raster position by (10,60), matching the other
            // branch.
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.RasterPos2(-1.0f, -1.0f);
            GL.Bitmap(0, 0, 0.0f, 0.0f, 10.0f, 60.0f, (byte[])null);
        }


        ++this.frameCount;
        if (fpsController.AnimationLoopRunning)
        {
            // The displayed figures are sampled every 16 frames so the text changes slowly enough
            // to read.
            if (this.frameCount >= 16)
            {
                this.fps = fpsController.RealFps;
                this.cpuPower = fpsController.CpuPower;
                this.frameCount = 0;
            }

            // After each line, the zero-size bitmap moves back by the width DrawText returned and
            // down by one font height, so the next line starts under the previous one.
            float y = this.textFont.font.Height;
            float x = this.glyphDict.DrawText("FPS " + this.fps.ToString("0.00"), this.textFont);
            GL.Bitmap(0, 0, 0.0f, 0.0f, -x, -y, (byte[])null);

            if (Context.SwapInterval > 0)
            {

                x = this.glyphDict.DrawText("VSync ON", this.textFont);
                GL.Bitmap(0, 0, 0.0f, 0.0f, -x, -y, (byte[])null);
            }
            else
            {
                x = this.glyphDict.DrawText("VSync OFF - FPS Accuracy : " + this.fpsController.Accuracy.ToString(), this.textFont);
                GL.Bitmap(0, 0, 0.0f, 0.0f, -x, -y, (byte[])null);
            }

            x = this.glyphDict.DrawText("CPU Poewr " + this.cpuPower.ToString("0.00"), this.textFont);
            GL.Bitmap(0, 0, 0.0f, 0.0f, -x, -y, (byte[])null);

            // Draws a bar: '|', then ' |' 100 px further on, then '>' placed cpuPower px past the
            // first mark. For cpuPower 40 and an x of 8 the last move is -100 - 8 + 40 = -68,
            // which lands 40 px in.
            this.glyphDict[this.textFont, '|'].Draw();
            GL.Bitmap(0, 0, 0.0f, 0.0f, 100, 0, (byte[])null);
            x = this.glyphDict.DrawText(" |", this.textFont);
            GL.Bitmap(0, 0, 0.0f, 0.0f, -100 - x + this.cpuPower, 0, (byte[])null);
            this.glyphDict[this.textFont, '>'].Draw();
        }
        else
        {
            // Shown while the frame controller's loop is stopped.
            this.glyphDict.DrawText("Spaceキーでアニメーションを開始・停止します。", this.textFont);
        }


		// Blocks until GL has executed all queued commands for this frame.
		GL.Finish();
	}

    /// <summary>
    /// Frame counter, plus the last sampled frame rate and CPU figure shown by the overlay.
    /// </summary>
    int frameCount;
    float fps;
    float cpuPower;


    public override void OnClientSizeChanged()
    {
        SetProjection();
    }

    public override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.KeyCode == Keys.Space)
            SwitchRotationAnimation();
    }

    /// <summary>
    /// Toggles the frame controller. Each stop also advances the accuracy from Precise to Default
    /// to Sloppy to Debug and back to Precise, so the next run uses the next mode, which the
    /// overlay shows when VSync is off.
    /// </summary>
    public void SwitchRotationAnimation()
    {

        if (fpsController.AnimationLoopRunning)
        {
            fpsController.StopAsync();
            switch (fpsController.Accuracy)
            {
                case FpstAccuracy.Precise:
                    fpsController.Accuracy = FpstAccuracy.Default;
                    break;
                case FpstAccuracy.Default:
                    fpsController.Accuracy = FpstAccuracy.Sloppy;
                    break;
                case FpstAccuracy.Sloppy:
                    fpsController.Accuracy = FpstAccuracy.Debug;
                    break;
                case FpstAccuracy.Debug:
                default:
                    fpsController.Accuracy = FpstAccuracy.Precise;
                    break;
            }
        }
        else
            fpsController.StartAsync();
    }


	/// <summary>
	/// Last mouse position; OnMouseMove turns it into per-event deltas and updates it after every
	/// move, whether a button is pressed or not.
	/// </summary>
	Point lastPos = new Point();
	public override void OnMouseDown(MouseEventArgs e)
	{
		lastPos = e.Location;
	}

	public override void OnMouseMove(MouseEventArgs e)
	{
		int dx = e.X - lastPos.X;
		// Y is inverted so moving the mouse up gives a positive dy.
		int dy = lastPos.Y - e.Y;

		switch (e.Button)
		{
			case MouseButtons.Left://パン
				{
					// Pan distance scales with the camera's distance from its centre: at d = 5, a
					// 10 px drag pans 5 * 0.002 * 10 = 0.1 units.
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
				// Dragging up 20 px zooms by 1 + 20 * 0.005 = 1.1; dragging down gives factors
				// below 1.
				cam.Zoom(1 + dy * 0.005f);

				this.RenderingControl.Invalidate();
				break;

			// Both buttons together move the camera sideways and, with dy going into the third
			// axis, along the view direction, at twice the pan rate.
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

		// One wheel notch (Delta 120) gives a factor of 1.1, and one notch the other way gives
		// 0.9.
		cam.Zoom(1 + e.Delta / 120.0f * 0.1f);
		this.RenderingControl.Invalidate();
	}





    /// <summary>
    /// Mesh model that also acts as a frame task, setting its world rotation from the time passed
    /// to Execute.
    /// </summary>
    public class AnimationTestObject : MeshModel, IFrameTask
    {
        /// <summary>
        /// Invocation bookkeeping: call count, time of the last call, accumulated time and the gap
        /// since the previous call.
        /// </summary>
        int invokedCount;
        double invokedTime;
        double elapsedTime;
        double elapsedTimeFromLastInvoke;

        float rotation;
        public float rotationSpeed = 0.072f;
        public float[] rotationAxis = { 0, 1, 0 };

        bool finished;


        public AnimationTestObject(string mqoFilePath, string name, float scale, bool visible, bool displayListEnabled)
            : base(mqoFilePath, name, scale, displayListEnabled, new MQOLoadingParams())
        { }


        /// <summary>
        /// The first call reports a zero gap because there is no earlier time to subtract; later
        /// calls add the gap to the accumulated time. The angle is computed from currentTime itself
        /// rather than accumulated, so it depends only on the time given: at currentTime 10 it is
        /// 0.072 * 10 = 0.72 about rotationAxis.
        /// </summary>
        public void Execute(double currentTime, double elapsedFromLastInvoke)
        {
            if (invokedCount == 0)
            {
                this.elapsedTimeFromLastInvoke = 0.0;
            }
            else
            {
                this.elapsedTimeFromLastInvoke = currentTime - invokedTime;
                this.elapsedTime += this.elapsedTimeFromLastInvoke;
            }
            this.invokedTime = currentTime;

            this.rotation += 1;

            this.Position.RotationMatrixWorld = Matrix.GetRotation((float)(rotationSpeed * currentTime), rotationAxis[0], rotationAxis[1], rotationAxis[2]);


            ++invokedCount;
        }


        public bool Finished
        {
            get
            {
                return this.finished;
            }
            set
            {
                this.finished = value;
            }
        }


        /// <summary>
        /// Never reports itself as skippable.
        /// </summary>
        public bool ToBeSkipped
        {
            get
            {
                return false;
            }
        }
    }


}
