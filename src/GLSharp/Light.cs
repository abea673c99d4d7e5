using System;

using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
	public enum LightType { Ambient, Directional, SpotLight }

	/// <summary>
	/// One of GL's lights; ON() enables and sets it under the current modelview matrix.
	/// </summary>
	public class Light
	{
		LightName name;
		LightType type;
		float[] position;
		float[] direction;

		public Light(LightName name, LightType type, float x, float y, float z, float dx, float dy, float dz)
		{
			this.name = name;
			this.type = type;
			this.position = new float[] { x, y, z, 1 };
			this.direction = new float[] { dx, dy, dz };
		}

		public void ON()
		{
			float[] white = { 1, 1, 1, 1 };
			float[] black = { 0, 0, 0, 1 };
			bool ambient = type == LightType.Ambient;
			GL.Enable((EnableCap)name);
			GL.Light(name, LightParameter.Ambient, ambient ? white : black);
			GL.Light(name, LightParameter.Diffuse, ambient ? black : white);
			GL.Light(name, LightParameter.Specular, ambient ? black : white);
			if (type == LightType.SpotLight)
			{
				GL.Light(name, LightParameter.Position, position);
				GL.Light(name, LightParameter.SpotDirection, direction);
				// A cone of 90 degrees each way: wide enough for the text that the light faces.
				GL.Light(name, LightParameter.SpotCutoff, 90.0f);
			}
			else
			{
				// A w of 0 makes the light directional: it shines along (dx, dy, dz).
				GL.Light(name, LightParameter.Position, new float[] { -direction[0], -direction[1], -direction[2], 0 });
				GL.Light(name, LightParameter.SpotCutoff, 180.0f);
			}
		}
	}
}
