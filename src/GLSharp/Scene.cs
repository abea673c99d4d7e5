using System;
using System.Windows.Forms;

namespace GLSharp
{
	/// <summary>
	/// What a GLSControl renders: set it as the control's RenderingScene.
	/// </summary>
	public abstract class Scene
	{
		FrameController frameController;

		public Scene()
			: this(new ImmediateFrameController())
		{
		}

		public Scene(FrameController frameController)
		{
			FrameController = frameController;
		}

		/// <summary>
		/// Decides when frames besides the control's paints are rendered.
		/// </summary>
		public FrameController FrameController
		{
			get { return frameController; }
			set
			{
				frameController = value;
				frameController.Scene = this;
			}
		}

		public GLSContext Context { get; private set; }

		/// <summary>
		/// The control this scene is set to; null while it is on none.
		/// </summary>
		public GLSControl RenderingControl { get; private set; }

		internal void Attach(GLSControl control, GLSContext context)
		{
			RenderingControl = control;
			Context = context;
			OnSetToRenderingControl(EventArgs.Empty);
		}

		internal void Detach()
		{
			OnPreRemovedFromRenderingControl(EventArgs.Empty);
			frameController.OnSceneRemoved();
			RenderingControl = null;
			Context = null;
		}

		internal void RenderFrame()
		{
			Context.MakeCurrent();
			RenderScene();
			Context.SwapBuffers();
		}

		protected abstract void OnSetToRenderingControl(EventArgs e);

		protected abstract void OnPreRemovedFromRenderingControl(EventArgs e);

		protected abstract void RenderScene();

		public virtual void OnClientSizeChanged()
		{
		}

		public virtual void OnMouseMove(MouseEventArgs e)
		{
		}

		public virtual void OnMouseWheel(MouseEventArgs e)
		{
		}

		public virtual void OnMouseDown(MouseEventArgs e)
		{
		}

		public virtual void OnMouseDoubleClick(MouseEventArgs e)
		{
		}

		public virtual void OnKeyDown(KeyEventArgs e)
		{
		}
	}

	/// <summary>
	/// Renders the scene's frames; every controller renders one when the control paints.
	/// </summary>
	public abstract class FrameController
	{
		internal Scene Scene;

		internal virtual void OnSceneRemoved()
		{
		}
	}

	/// <summary>
	/// Renders a frame only when the control paints (Invalidate, Refresh, expose).
	/// </summary>
	public class ImmediateFrameController : FrameController
	{
	}
}
