using System;
using System.Drawing;
using System.Windows.Forms;

using OpenTK;

namespace GLSharp
{
	/// <summary>
	/// Toggles a form between its window and a borderless full screen at a chosen resolution.
	/// </summary>
	public class FullScreenModeController
	{
		Form form;
		bool fullScreen;
		FormBorderStyle windowBorder;
		Rectangle windowBounds;

		public FullScreenModeController(Form form)
		{
			this.form = form;
		}

		public Size FullScreenResolution { get; set; }

		public void SwitchScreenMode(DisplayDevice device)
		{
			if (!fullScreen)
			{
				windowBorder = form.FormBorderStyle;
				windowBounds = form.Bounds;
				// The device keeps its current resolution where this size is not offered.
				device.ChangeResolution(FullScreenResolution.Width, FullScreenResolution.Height,
					device.BitsPerPixel, device.RefreshRate);
				form.FormBorderStyle = FormBorderStyle.None;
				form.Bounds = device.Bounds;
			}
			else
			{
				device.RestoreResolution();
				form.FormBorderStyle = windowBorder;
				form.Bounds = windowBounds;
			}
			fullScreen = !fullScreen;
		}
	}
}
