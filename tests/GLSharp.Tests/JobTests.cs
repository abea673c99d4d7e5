/*
 * Drives the demo as a user would. Each test builds and shows a fresh Form1, picks scenes through
 * its menus, and reads the rendered frame as a Bitmap. Mouse and key handlers are raised on the
 * GLSControl by reflection, and Mono's modal file dialog is answered from a timer. All form work
 * goes through Ui.Run, and Dispose closes the form after each test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using GLSharp.Demo;
using GLSharp_Demo1;
using Xunit;

namespace GLSharp.Tests
{
	/// <summary>
	/// Each job of the demo, through a shown Form1 and its menu items.
	/// </summary>
	public class JobTests : IDisposable
	{
		/// <summary>
		/// Resolved against the working directory, so this file must sit beside the running tests.
		/// </summary>
		const string Model = "リュウキュウベニイトトンボ.mqo";

		Form1 form;
		GLSControl control;

		public JobTests()
		{
			Ui.Run(() =>
			{
				form = new Form1();
				form.Show();
				// Single throws unless the form holds exactly one GLSControl.
				control = form.Controls.OfType<GLSControl>().Single();
			});
		}

		public void Dispose()
		{
			Ui.Run(() => form.Dispose());
		}

		ToolStripMenuItem Item(string menu, string item)
		{
			// Single throws if a menu or item is missing or duplicated, so a renamed entry fails
			// the test instead of being skipped.
			return form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(m => m.Text == menu)
				.DropDownItems.Cast<ToolStripMenuItem>().Single(i => i.Text == item);
		}

		Bitmap Pick(string item)
		{
			return Ui.Run(() =>
			{
				// The click and the capture run in one Ui.Run call, so the frame shows the scene
				// that was just chosen.
				Item("Scene", item).PerformClick();
				return Ui.Frame(control);
			});
		}

		Bitmap Frame()
		{
			return Ui.Run(() => Ui.Frame(control));
		}

		/// <summary>
		/// Raises a mouse or key event on the control, as Windows Forms does.
		/// </summary>
		void Raise(string handler, EventArgs e)
		{
			// The handlers are protected, so reflection is the only way to call them from here.
			Ui.Run(() => typeof(GLSControl).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(control, new object[] { e }));
		}

		void Drag(MouseButtons buttons, int dx, int dy)
		{
			// There is a press and one move but no release. The (30,-20) used below moves to
			// (130,80), which MQOViewer reads as rotH 30 and rotV 20.
			Raise("OnMouseDown", new MouseEventArgs(buttons, 1, 100, 100, 0));
			Raise("OnMouseMove", new MouseEventArgs(buttons, 0, 100 + dx, 100 + dy, 0));
		}

		/// <summary>
		/// The colour where a point of the z = 0 plane shows, the view's centre at (0, 0) and
		/// height units high.
		/// </summary>
		static Color At(Bitmap frame, float height, float x, float y)
		{
			// Pixels per unit come from the frame height. In a 400 px high frame showing 20 units,
			// x = 5 lands 100 px right of centre. Y is negated because image rows grow downward.
			float scale = frame.Height / height;
			return frame.GetPixel((int)(frame.Width / 2 + x * scale), (int)(frame.Height / 2 - y * scale));
		}

		static int Count(Bitmap frame, Func<Color, bool> match)
		{
			int count = 0;
			// Only every second row and column is read, so thresholds count roughly a quarter of
			// the pixels.
			for (int y = 0; y < frame.Height; y += 2)
				for (int x = 0; x < frame.Width; x += 2)
					if (match(frame.GetPixel(x, y)))
						++count;
			return count;
		}

		static bool Same(Bitmap a, Bitmap b)
		{
			// Compares every 7th pixel in raster order, mapping index k to (k % width, k / width).
			// With width 100, i = 20 reads pixel 140, which is (40, 1). Both frames must be the
			// same size.
			return Enumerable.Range(0, a.Width * a.Height / 7)
				.All(i => a.GetPixel(i * 7 % a.Width, i * 7 / a.Width) == b.GetPixel(i * 7 % a.Width, i * 7 / a.Width));
		}

		/// <summary>
		/// Whether a pixel is the clear colour (0.1, 0.2, 0.3) of most scenes.
		/// </summary>
		static bool IsBackground(Color c)
		{
			// The clear colour times 255 comes to about 25, 51 and 76, and each channel is allowed
			// ±2.
			return Math.Abs(c.R - 25) < 3 && Math.Abs(c.G - 51) < 3 && Math.Abs(c.B - 76) < 3;
		}

		/// <summary>
		/// Answers the next file dialog from a timer: with a file name, or cancelled with null.
		/// </summary>
		static void AnswerFileDialog(string fileName)
		{
			// A Forms timer ticks on the UI thread, so it keeps firing while ShowDialog's modal
			// loop blocks the code that opened the dialog.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 300;
			int shown = 0;
			timer.Tick += (s, e) =>
			{
				// The dialog is found by type name alone, because Mono's dialog form is not a
				// public type.
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm");
				// Mono's dialog makes thumbnails of the folder's images on a thread that calls
				// back into the UI; closing it before they are done deadlocks.
				if (dialog == null || ++shown < 4)
					return;
				// The timer stops before clicking, so it cannot act on a later dialog. The fourth
				// tick with the dialog open comes about 1.2 s after it appears.
				timer.Stop();
				// The dialog's private owner is the FileDialog, and its private combo box and
				// buttons are reached by field name.
				object owner = dialog.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
				Func<string, object> field = name => typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
				if (fileName != null)
					((ComboBox)field("fileNameComboBox")).Text = fileName;
				((Button)field(fileName != null ? "openSaveButton" : "cancelButton")).PerformClick();
			};
			// It must be started before the call that opens the dialog, since that call does not
			// return until the dialog closes.
			timer.Start();
		}

		[Fact]
		public void StartShowsTheMenusAndTheTextScene()
		{
			Assert.Equal("GLSharp Sample", form.Text);
			Assert.Equal(new[] { "Scene", "Setting", "Program" }, form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
			Assert.IsType<TextSample>(control.RenderingScene);
			// More than 20 sampled pixels must be strongly blue.
			Assert.True(Count(Frame(), c => c.B > 200) > 20);
		}

		[Fact]
		public void TextDrawsItsThreeKindsOfTextCountsFramesNavigatesAndSaves()
		{
			Bitmap frame = Pick("Text");
			// These are Color.DeepSkyBlue and Color.Tomato, matched exactly. The next two checks
			// are looser reds and oranges.
			Assert.True(Count(frame, c => c.R == 0 && c.G == 191 && c.B == 255) > 20);
			Assert.True(Count(frame, c => c.R == 255 && c.G == 99 && c.B == 71) > 20);
			Assert.True(Count(frame, c => c.R > 120 && c.G < 40 && c.B < 60) > 100);
			Assert.True(Count(frame, c => c.R > 200 && c.G > 80 && c.G < 160 && c.B < 100) > 20);
			// The private counter must rise by exactly one for each captured frame.
			FieldInfo frameCount = typeof(TextSample).GetField("frameCount", BindingFlags.NonPublic | BindingFlags.Instance);
			int frames = (int)frameCount.GetValue(control.RenderingScene);
			Frame();
			Assert.Equal(frames + 1, frameCount.GetValue(control.RenderingScene));

			// Each button combination must change the picture compared with the frame before it,
			// not with the first.
			foreach (MouseButtons buttons in new[] { MouseButtons.Left, MouseButtons.Right, MouseButtons.Middle, MouseButtons.Left | MouseButtons.Right })
			{
				Drag(buttons, 30, -20);
				Bitmap moved = Frame();
				Assert.False(Same(frame, moved), buttons.ToString());
				frame = moved;
			}
			Raise("OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 100, 100, 120));
			Assert.False(Same(frame, Frame()));

			string path = Path.Combine(Path.GetTempPath(), "glsharp-capture.png");
			// Deleting first means a file left over from an earlier run cannot pass the size
			// check.
			File.Delete(path);
			Ui.Run(() =>
			{
				AnswerFileDialog(path);
				typeof(GLSControl).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 100, 100, 0) });
			});
			// The double-click is expected to save a capture the size of the client area. The
			// Bitmap constructor throws if nothing was written.
			using (Bitmap saved = new Bitmap(path))
				Assert.Equal(control.ClientSize, saved.Size);
		}

		[Fact]
		public void SimpleTriangleIsRedGreenAndBlueOnBlack()
		{
			Bitmap frame = Pick("Simple Triangle");
			// Coordinates are in a view 2 units high. The corner is black, and the three points
			// sit near the triangle's three corners.
			Assert.Equal(Color.FromArgb(0, 0, 0), At(frame, 2, -0.95f, 0.95f));
			Color red = At(frame, 2, -0.7f, -0.55f), green = At(frame, 2, 0.7f, -0.55f), blue = At(frame, 2, 0, 0.7f);
			Assert.True(red.R > 200 && red.G < 60 && red.B < 60, red.ToString());
			Assert.True(green.G > 200 && green.R < 60 && green.B < 60, green.ToString());
			Assert.True(blue.B > 200 && blue.R < 60 && blue.G < 60, blue.ToString());
		}

		[Fact]
		public void TextureSampleShowsTheSquareFromBothSides()
		{
			Bitmap frame = Pick("Texture Sample");
			Assert.Equal(Color.FromArgb(255, 255, 255), At(frame, 20, 0, 0));
			// The square covers the centre but not 8 units above it. A 180 px right drag turns the
			// view to its back, which must also show white.
			Assert.True(IsBackground(At(frame, 20, 0, 8)));
			Drag(MouseButtons.Right, 180, 0);
			Assert.Equal(Color.FromArgb(255, 255, 255), At(Frame(), 20, 0, 0));
		}

		[Fact]
		public void MQOViewerShowsTheChosenModelAndNothingWhenCancelled()
		{
			// The dialog is answered before Pick opens it. A full path is given because the dialog
			// may open in another folder.
			Ui.Run(() => AnswerFileDialog(Path.GetFullPath(Model)));
			Assert.False(IsBackground(At(Pick("MQO Viewer"), 2, 0, 0)));
			Drag(MouseButtons.Right, 40, 30);
			Assert.False(IsBackground(At(Frame(), 2, 0, 0)));

			Ui.Run(() => AnswerFileDialog(null));
			// When cancelled, no model is loaded, so the centre shows only the clear colour.
			Assert.True(IsBackground(At(Pick("MQO Viewer"), 2, 0, 0)));
		}

		[Fact]
		public void TextClockShowsTheTimeTurningOnItsOwn()
		{
			Bitmap frame = Pick("3D Text Clock");
			// No input arrives during the wait, so any change comes from the scene's own
			// animation.
			Thread.Sleep(500);
			Bitmap later = Frame();
			Assert.True(Count(later, c => c.R > 200 && c.G > 200 && c.B > 200) > 50);
			Assert.False(Same(frame, later));
		}

		[Fact]
		public void TessellationFillsByOddWindingOnBothSides()
		{
			Bitmap frame = Pick("Tessellation");
			Color blue = Color.FromArgb(0, 0, 255);
			Assert.Equal(blue, At(frame, 20, 0.5f, 0.5f));
			Assert.Equal(blue, At(frame, 20, 6.5f, 6));
			// This point lies in a gap of the odd-winding fill, so the background shows through.
			Assert.True(IsBackground(At(frame, 20, 5.5f, 0.05f)));
			Drag(MouseButtons.Right, 180, 0);
			Color back = At(Frame(), 20, 0.5f, 0.5f);
			// After turning to the back, the same point must still be blue-tinted with no green.
			Assert.True(back.B > 40 && back.G == 0, back.ToString());
		}

		[Fact]
		public void AnimationTurnsTheModelWhileSpaceRunsIt()
		{
			// The scene reads its model beside the running program: here, the test host.
			string model = Path.Combine(Application.StartupPath, Model);
			// Only a copy made here is deleted afterwards, so a model already beside the host is
			// left alone.
			bool copied = !File.Exists(model);
			if (copied)
				File.Copy(Model, model);
			try
			{
				Bitmap frame = Pick("Animation");
				FpsController fps = (FpsController)control.RenderingScene.FrameController;
				Assert.False(IsBackground(At(frame, 2, 0, 0)));
				// The first Space starts the loop. The second is checked with no wait, so stopping
				// must take effect at once.
				Raise("OnKeyDown", new KeyEventArgs(Keys.Space));
				Thread.Sleep(600);
				Assert.True(fps.AnimationLoopRunning);
				Assert.False(Same(frame, Frame()));
				Assert.InRange(fps.RealFps, 1, 100);
				Raise("OnKeyDown", new KeyEventArgs(Keys.Space));
				Assert.False(fps.AnimationLoopRunning);
				Assert.Equal(FpstAccuracy.Default, fps.Accuracy);
			}
			finally
			{
				// The scene is taken off in finally, so the loop stops even when an assertion
				// fails.
				Ui.Run(() => control.RenderingScene = null);
				if (copied)
					File.Delete(model);
			}
		}

		[Fact]
		public void QuadricsAreAGreenSphereBlueConeRedDiscAndYellowPartialDisc()
		{
			Bitmap frame = Pick("GLU Quadrics Sample");
			Func<Color, bool> green = c => c.G > 100 && c.R < 60 && c.B < 60;
			Assert.True(green(At(frame, 25, -5, 5)));
			// In a view 25 units high, each point sits inside one quadric.
			Color cone = At(frame, 25, -5, -7), disc = At(frame, 25, 5, -5.5f), partial = At(frame, 25, 8.5f, 0);
			Assert.True(cone.B > 100 && cone.R < 60 && cone.G < 60, cone.ToString());
			Assert.True(disc.R > 100 && disc.G < 60 && disc.B < 60, disc.ToString());
			Assert.True(partial.R > 100 && partial.G > 100 && partial.B < 60, partial.ToString());
		}

		[Fact]
		public void FullScreenCoversTheScreenAndComesBack()
		{
			ToolStripMenuItem item = Item("Setting", "Full Screen");
			// The windowed bounds are kept so that leaving full screen can be checked to restore
			// them exactly.
			Rectangle bounds = form.Bounds;
			Ui.Run(() => item.PerformClick());
			Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
			Assert.Equal(OpenTK.DisplayDevice.Default.Bounds, form.Bounds);
			Ui.Run(() => item.PerformClick());
			Assert.Equal(FormBorderStyle.Sizable, form.FormBorderStyle);
			Assert.Equal(bounds, form.Bounds);
		}

		[Fact]
		public void VSyncFollowsSwapControlAndSetsTheInterval()
		{
			ToolStripMenuItem item = Item("Setting", "VSync");
			// The item is enabled only where the context supports swap control. Checking it sets
			// the interval to 1, and unchecking sets it to 0.
			Assert.Equal(Ui.Run(() => control.Context.SwapControlSupported), item.Enabled);
			if (item.Enabled)
			{
				Ui.Run(() => item.Checked = true);
				Assert.Equal(1, Ui.Run(() => control.Context.SwapInterval));
				Ui.Run(() => item.Checked = false);
				Assert.Equal(0, Ui.Run(() => control.Context.SwapInterval));
			}
		}

		[Fact]
		public void ExitClosesTheWindow()
		{
			Ui.Run(() => Item("Program", "Exit").PerformClick());
			// Exit must dispose the form, not just hide it.
			Assert.True(form.IsDisposed);
		}
	}
}
