using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using OpenTK.Graphics.OpenGL;

using Xunit;

// GUI and GL tests share one UI thread and one display: they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GLSharp.Tests
{
	/// <summary>
	/// A UI thread with a message loop; tests run their GUI and GL work on it.
	/// </summary>
	static class Ui
	{
		static readonly Control invoker = Start();

		static Control Start()
		{
			// The thread touches no static of this class: the type is still being initialised.
			Control control = null;
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				control = new Control();
				control.CreateControl();
				ready.Set();
				Application.Run();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			ready.WaitOne();
			return control;
		}

		public static T Run<T>(Func<T> work)
		{
			return (T)invoker.Invoke(work);
		}

		public static void Run(Action work)
		{
			invoker.Invoke(work);
		}
	
		static GLSControl host;

		/// <summary>
		/// A GLSControl on a shown form, for tests that need a context (call it on the UI thread).
		/// </summary>
		public static GLSControl Host
		{
			get
			{
				if (host == null)
				{
					Form form = new Form();
					form.ClientSize = new Size(200, 200);
					host = new GLSControl();
					host.Dock = DockStyle.Fill;
					form.Controls.Add(host);
					form.Show();
				}
				host.Context.MakeCurrent();
				return host;
			}
		}

		/// <summary>
		/// Renders the control's frame and reads it back from the back buffer.
		/// </summary>
		public static Bitmap Frame(GLSControl control)
		{
			control.Refresh();
			control.Context.MakeCurrent();
			return Capture.CaptureBufferAsBitmapRGBA(ReadBufferMode.Back, 0, 0, control.ClientSize.Width, control.ClientSize.Height, true);
		}
	}

	/// <summary>
	/// A scene that counts its frames.
	/// </summary>
	class CountingScene : Scene
	{
		public int frames;

		public CountingScene(FrameController controller)
			: base(controller)
		{
		}

		protected override void OnSetToRenderingControl(EventArgs e)
		{
		}

		protected override void OnPreRemovedFromRenderingControl(EventArgs e)
		{
		}

		protected override void RenderScene()
		{
			++frames;
		}
	}
}
