using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace GLSharp
{
	/// <summary>
	/// How the loop waits for the next frame.
	/// </summary>
	public enum FpstAccuracy
	{
		/// <summary>Sleeps, then spins to the exact time.</summary>
		Precise,
		/// <summary>Sleeps to the time.</summary>
		Default,
		/// <summary>Sleeps one whole period after each frame, whatever the work took.</summary>
		Sloppy,
		/// <summary>Does not wait.</summary>
		Debug,
	}

	/// <summary>
	/// Work that an FpsController runs once a frame, before the frame is rendered.
	/// </summary>
	public interface IFrameTask
	{
		/// <param name="currentTime">milliseconds since the loop started</param>
		/// <param name="elapsedFromLastInvoke">milliseconds since the last frame</param>
		void Execute(double currentTime, double elapsedFromLastInvoke);

		bool Finished { get; set; }

		bool ToBeSkipped { get; }
	}

	/// <summary>
	/// Besides the control's paints, renders Fps frames a second from a background loop that runs
	/// each frame's tasks and rendering on the control's UI thread.
	/// </summary>
	public class FpsController : FrameController
	{
		public int Fps { get; set; } = 60;

		public FpstAccuracy Accuracy { get; set; }

		public List<IFrameTask> BackgroundTasks { get; } = new List<IFrameTask>();

		/// <summary>
		/// Milliseconds since StartAsync, of the frame being rendered.
		/// </summary>
		public double CurrentFrameTime { get; private set; }

		/// <summary>
		/// Frames rendered a second, as measured.
		/// </summary>
		public float RealFps { get; private set; }

		/// <summary>
		/// Percent of the frame period spent on tasks and rendering.
		/// </summary>
		public float CpuPower { get; private set; }

		// The running loop's token; a loop whose token is no longer this one ends.
		object run;
		double lastFrameTime;

		public bool AnimationLoopRunning
		{
			get { return run != null; }
		}

		public void StartAsync()
		{
			if (run != null)
			{
				return;
			}
			object token = run = new object();
			Stopwatch watch = Stopwatch.StartNew();
			lastFrameTime = 0;
			Thread thread = new Thread(() => Loop(token, watch));
			thread.IsBackground = true;
			thread.Start();
		}

		public void StopAsync()
		{
			run = null;
		}

		internal override void OnSceneRemoved()
		{
			StopAsync();
		}

		void Loop(object token, Stopwatch watch)
		{
			int frames = 0;
			double countStart = 0;
			double next = 0;
			while (run == token)
			{
				double period = 1000.0 / Fps;
				double start = watch.Elapsed.TotalMilliseconds;
				Control control = Scene == null ? null : Scene.RenderingControl;
				try
				{
					control.Invoke((MethodInvoker)(() => Frame(token, start)));
				}
				catch (Exception e) when (control == null || e is ObjectDisposedException || e is InvalidOperationException)
				{
					// The scene is on no control, or its control is gone: the loop ends.
					if (run == token) run = null;
					break;
				}
				double now = watch.Elapsed.TotalMilliseconds;
				CpuPower = (float)Math.Min(100.0, (now - start) / period * 100.0);
				++frames;
				if (now - countStart >= 500)
				{
					RealFps = (float)(frames * 1000.0 / (now - countStart));
					frames = 0;
					countStart = now;
				}

				next = Math.Max(next + period, now);
				switch (Accuracy)
				{
					case FpstAccuracy.Precise:
						if (next - now > 2)
						{
							Thread.Sleep((int)(next - now) - 1);
						}
						while (watch.Elapsed.TotalMilliseconds < next)
						{
							Thread.SpinWait(100);
						}
						break;
					case FpstAccuracy.Default:
						if (next > now)
						{
							Thread.Sleep((int)Math.Ceiling(next - now));
						}
						break;
					case FpstAccuracy.Sloppy:
						Thread.Sleep((int)period);
						break;
				}
			}
		}

		void Frame(object token, double time)
		{
			if (run != token || Scene.RenderingControl == null)
			{
				return;
			}
			double elapsed = time - lastFrameTime;
			lastFrameTime = time;
			BackgroundTasks.RemoveAll(task => task.Finished);
			foreach (IFrameTask task in BackgroundTasks.ToArray())
			{
				if (!task.ToBeSkipped)
				{
					task.Execute(time, elapsed);
				}
			}
			CurrentFrameTime = time;
			Scene.RenderFrame();
		}
	}
}
