/*
 * Checks Camera math by letting GL build the view and projection matrices, reading them back and
 * transforming points by hand. Also checks that FpsController runs, skips and retires frame tasks
 * and stops its loop. All GL work goes through Ui.Run against the shared test host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using OpenTK.Graphics.OpenGL;
using Xunit;

namespace GLSharp.Tests
{
	public class CameraTests
	{
		/// <summary>
		/// Where a point lands: in eye coordinates after ApplyView, in normalised device
		/// coordinates after ApplyProjection too.
		/// </summary>
		static float[] Place(Camera cam, bool project, float x, float y, float z)
		{
			// GL returns matrices in column-major order, so entry (row i, column j) is at index
			// 4j+i.
			return Ui.Run(() =>
			{
				GLSControl host = Ui.Host;
				float[] m = new float[16], p = new float[16];
				GL.MatrixMode(MatrixMode.Modelview);
				GL.LoadIdentity();
				cam.ApplyView();
				GL.GetFloat(GetPName.ModelviewMatrix, m);
				GL.MatrixMode(MatrixMode.Projection);
				GL.LoadIdentity();
				cam.ApplyProjection();
				GL.GetFloat(GetPName.ProjectionMatrix, p);
				float[] eye = new float[4], clip = new float[4];
				for (int i = 0; i < 4; ++i)
				{
					// The point has w = 1, so the translation column m[12+i] is added once.
					eye[i] = m[i] * x + m[4 + i] * y + m[8 + i] * z + m[12 + i];
				}
				if (!project)
				{
					return eye;
				}
				for (int i = 0; i < 4; ++i)
				{
					clip[i] = p[i] * eye[0] + p[4 + i] * eye[1] + p[8 + i] * eye[2] + p[12 + i] * eye[3];
				}
				// Perspective divide, giving normalised device coordinates where the visible range
				// is -1 to 1 on each axis.
				return new float[] { clip[0] / clip[3], clip[1] / clip[3], clip[2] / clip[3] };
			});
		}

		static Camera NewCamera()
		{
			// Ten units up +z, looking at the origin with +y up.
			return new Camera(0, 0, 10, 0, 0, 0, 0, 1, 0);
		}

		[Fact]
		public void OrbitAndRollTurnTheSceneTheWayOfTheDrag()
		{
			Camera cam = NewCamera();
			// After a quarter turn, a point just in front of the centre shows 1 unit to the right
			// at the centre's depth of -10.
			cam.RotateH(90);
			float[] p = Place(cam, false, 0, 0, 1);
			Assert.Equal(1, p[0], 3);
			Assert.Equal(-10, p[2], 3);

			cam = NewCamera();
			cam.RotateV(90);
			Assert.Equal(1, Place(cam, false, 0, 0, 1)[1], 3);

			// A drag to the right turns the scene clockwise: its top goes right.
			cam = NewCamera();
			cam.RotateC(90);
			Assert.Equal(1, Place(cam, false, 0, 1, 0)[0], 3);
			// Rolling leaves the distance to the centre unchanged.
			Assert.Equal(10, cam.GetDistanceFromCenter(), 3);
		}

		[Fact]
		public void TranslateMovesTheSceneOnTheViewAndZoomDividesTheDistance()
		{
			Camera cam = NewCamera();
			// Translating by (1,2,3) moves the origin to (1,2,-7), which is 3 units nearer than
			// -10. The distance stays 10, so the centre moves with the camera.
			cam.TranslateOnViewWithCenter(1, 2, 3);
			float[] p = Place(cam, false, 0, 0, 0);
			Assert.Equal(new float[] { 1, 2, -7 }, new[] { p[0], p[1], p[2] }, new Near());
			Assert.Equal(10, cam.GetDistanceFromCenter(), 3);

			// Zoom(2) divides the distance from 10 to 5 and the ortho height with it.
			cam.Zoom(2);
			Assert.Equal(5, cam.GetDistanceFromCenter(), 3);
			Assert.Equal(5, cam.orthoHeight, 3);
		}

		[Fact]
		public void BothProjectionsShowTheOrthoHeight()
		{
			Camera cam = new Camera(0, 0, 20, 0, 0, 0, 0, 1, 0);
			// With a 2:1 aspect and height 20 at distance 20, y = 10 is the top edge, which is 1
			// in device coordinates.
			cam.SetAspect(new Size(200, 100));
			cam.SetFovyFromOrthoHeight(20);
			Assert.Equal(1, Place(cam, true, 0, 10, 0)[1], 3);

			cam.ProjectionMode = ProjectionMode.Orthographic;
			// Height 2 and aspect 2 give a 4 by 2 view, so (2,1) lands on the corner (1,1).
			cam.orthoHeight = 2;
			float[] p = Place(cam, true, 2, 1, 0);
			Assert.Equal(1, p[0], 3);
			Assert.Equal(1, p[1], 3);
		}

		class Near : IEqualityComparer<float>
		{
			public bool Equals(float a, float b)
			{
				// A tolerance of 1e-3. GetHashCode is constant so that values equal within the
				// tolerance never hash apart.
				return Math.Abs(a - b) < 1e-3;
			}

			public int GetHashCode(float f)
			{
				return 0;
			}
		}
	}

	public class FpsControllerTests
	{
		/// <summary>
		/// Records the time of each Execute call. Skip and Finished are what the controller reads
		/// to skip or drop the task.
		/// </summary>
		class Task : IFrameTask
		{
			public List<double> times = new List<double>();
			public bool skip;

			public void Execute(double currentTime, double elapsedFromLastInvoke)
			{
				times.Add(currentTime);
			}

			public bool Finished { get; set; }

			public bool ToBeSkipped
			{
				get { return skip; }
			}
		}

		[Fact]
		public void LoopRunsTasksInMillisecondsSkipsAndRetiresThemAndStops()
		{
			FpsController fps = new FpsController();
			// At 50 fps a frame is 20 ms, so about 30 frames fit in the 600 ms run.
			fps.Fps = 50;
			CountingScene scene = new CountingScene(fps);
			Task running = new Task(), skipped = new Task { skip = true }, finished = new Task { Finished = true };
			fps.BackgroundTasks.AddRange(new[] { running, skipped, finished });
			Ui.Run(() => Ui.Host.RenderingScene = scene);

			fps.StartAsync();
			Thread.Sleep(600);
			fps.StopAsync();
			// The 100 ms wait gives the loop time to exit before the frame count is taken. The 200
			// ms afterwards must add no frames.
			Thread.Sleep(100);
			int frames = Ui.Run(() => scene.frames);
			Thread.Sleep(200);

			Assert.Equal(frames, Ui.Run(() => scene.frames));
			Assert.False(fps.AnimationLoopRunning);
			Assert.True(running.times.Count >= 5);
			// Times are in milliseconds, so the last one falls between 300 and 3000.
			Assert.InRange(running.times[running.times.Count - 1], 300, 3000);
			Assert.Equal(fps.CurrentFrameTime, running.times[running.times.Count - 1]);
			Assert.Empty(skipped.times);
			// The finished task has been removed from the list, while the skipped one stays
			// without ever running.
			Assert.Equal(new IFrameTask[] { running, skipped }, fps.BackgroundTasks);
			Assert.InRange(fps.RealFps, 1, 100);
			Assert.InRange(fps.CpuPower, 0, 100);
		}

		[Fact]
		public void TakingTheSceneOffTheControlStopsItsLoop()
		{
			FpsController fps = new FpsController();
			CountingScene scene = new CountingScene(fps);
			Ui.Run(() => Ui.Host.RenderingScene = scene);
			fps.StartAsync();
			Thread.Sleep(200);
			// Taking the scene off the control must both stop the loop and clear its
			// RenderingControl.
			Ui.Run(() => Ui.Host.RenderingScene = null);
			int frames = Ui.Run(() => scene.frames);
			Thread.Sleep(200);

			Assert.False(fps.AnimationLoopRunning);
			Assert.Null(scene.RenderingControl);
			Assert.True(frames > 0);
			Assert.Equal(frames, Ui.Run(() => scene.frames));
		}
	}
}
