using System;
using System.Drawing;
using System.Drawing.Imaging;

using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
	/// <summary>
	/// Surface terms, an optional texture and an alpha test.
	/// </summary>
	public class Material : IDisposable
	{
		public string name;
		public float[] diffuse;
		public float[] ambient;
		public float[] emission;
		public float[] specular;
		public float shininess;
		public string textureFile;
		public bool alphaTestEnabled;

		int texture;

		public Material(string name, Color color, float alpha)
			: this(name, color.R / 255f, color.G / 255f, color.B / 255f, alpha)
		{
		}

		public Material(string name, float r, float g, float b, float a)
			: this(name, r, g, b, a, 1, 1, 0, 0, 0)
		{
		}

		/// <summary>
		/// Metasequoia's terms: diffuse, ambient and emission are the colour times each factor,
		/// specular is spc grey, shininess is power.
		/// </summary>
		public Material(string name, Color color, float alpha, float dif, float amb, float emi, float spc, float power)
			: this(name, color.R / 255f, color.G / 255f, color.B / 255f, alpha, dif, amb, emi, spc, power)
		{
		}

		public Material(string name, Color color, float alpha, string textureFile, bool alphaTest)
			: this(name, color, alpha)
		{
			this.textureFile = textureFile;
			this.alphaTestEnabled = alphaTest;
		}

		Material(string name, float r, float g, float b, float a, float dif, float amb, float emi, float spc, float power)
		{
			this.name = name;
			diffuse = new float[] { r * dif, g * dif, b * dif, a };
			ambient = new float[] { r * amb, g * amb, b * amb, a };
			emission = new float[] { r * emi, g * emi, b * emi, a };
			specular = new float[] { spc, spc, spc, a };
			shininess = power;
		}

		public static Material GetWhiteDefaultMaterial()
		{
			return new Material("default", Color.White, 1.0f);
		}

		/// <summary>
		/// Sets the glMaterial terms, front and back.
		/// </summary>
		public void ApplyMaterialParams()
		{
			ApplyMaterialParams(MaterialFace.FrontAndBack);
		}

		internal void ApplyMaterialParams(MaterialFace face)
		{
			GL.Material(face, MaterialParameter.Diffuse, diffuse);
			GL.Material(face, MaterialParameter.Ambient, ambient);
			GL.Material(face, MaterialParameter.Emission, emission);
			GL.Material(face, MaterialParameter.Specular, specular);
			GL.Material(face, MaterialParameter.Shininess, shininess);
		}

		internal void ApplyAlphaTest()
		{
			if (alphaTestEnabled)
			{
				GL.Enable(EnableCap.AlphaTest);
			}
			else
			{
				GL.Disable(EnableCap.AlphaTest);
			}
		}

		public void Apply()
		{
			Apply(GL.IsEnabled(EnableCap.Lighting));
		}

		/// <summary>
		/// The terms with lighting, the colour without; the alpha test; the texture, if any.
		/// </summary>
		public void Apply(bool lighting)
		{
			if (lighting)
			{
				ApplyMaterialParams();
			}
			else
			{
				GL.Color4(diffuse);
			}
			ApplyAlphaTest();
			if (textureFile == null)
			{
				GL.Disable(EnableCap.Texture2D);
				return;
			}
			if (texture == 0)
			{
				texture = LoadTexture(textureFile);
			}
			GL.BindTexture(TextureTarget.Texture2D, texture);
			GL.Enable(EnableCap.Texture2D);
		}

		/// <summary>
		/// Uploads an image file as a texture, its bottom row first as GL expects.
		/// </summary>
		static int LoadTexture(string file)
		{
			using (Bitmap bitmap = new Bitmap(file))
			{
				bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
				BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size),
					ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				int id = GL.GenTexture();
				GL.BindTexture(TextureTarget.Texture2D, id);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
				GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, data.Width, data.Height, 0,
					OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
				bitmap.UnlockBits(data);
				return id;
			}
		}

		/// <summary>
		/// Deletes its texture; the context must be current.
		/// </summary>
		public void Dispose()
		{
			if (texture != 0)
			{
				GL.DeleteTexture(texture);
				texture = 0;
			}
		}
	}
}
