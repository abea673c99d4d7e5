using System;
using System.Collections.Generic;

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
	/// <summary>
	/// A 4x4 matrix in GL's column order.
	/// </summary>
	public class Matrix
	{
		internal Matrix4 value;

		public Matrix()
			: this(Matrix4.Identity)
		{
		}

		Matrix(Matrix4 value)
		{
			this.value = value;
		}

		/// <summary>
		/// Rotation of degrees about the axis (x, y, z).
		/// </summary>
		public static Matrix GetRotation(float degrees, float x, float y, float z)
		{
			return new Matrix(Matrix4.CreateFromAxisAngle(new Vector3(x, y, z), MathHelper.DegreesToRadians(degrees)));
		}

		/// <summary>
		/// Heading about Y, pitch about X and bank about Z, degrees; bank is applied first.
		/// </summary>
		public static Matrix GetRotationHPB(float h, float p, float b)
		{
			return new Matrix(Matrix4.CreateRotationZ(MathHelper.DegreesToRadians(b))
				* Matrix4.CreateRotationX(MathHelper.DegreesToRadians(p))
				* Matrix4.CreateRotationY(MathHelper.DegreesToRadians(h)));
		}

		public void Apply()
		{
			GL.MultMatrix(ref value);
		}
	}

	public static class Vector
	{
		public static float[] GetScaled(float[] v, float s)
		{
			float[] scaled = new float[v.Length];
			for (int i = 0; i < v.Length; ++i)
			{
				scaled[i] = v[i] * s;
			}
			return scaled;
		}
	}

	/// <summary>
	/// Axis-aligned bounding box; a new one is all zeros.
	/// </summary>
	public class AABB
	{
		public float[] min = new float[3];
		public float[] max = new float[3];
		public float[] center = new float[3];

		public AABB()
		{
		}

		/// <summary>
		/// The box round the points; all zeros where there are none.
		/// </summary>
		public AABB(IEnumerable<float[]> points)
		{
			bool first = true;
			foreach (float[] p in points)
			{
				for (int i = 0; i < 3; ++i)
				{
					min[i] = first ? p[i] : Math.Min(min[i], p[i]);
					max[i] = first ? p[i] : Math.Max(max[i], p[i]);
					center[i] = (min[i] + max[i]) / 2;
				}
				first = false;
			}
		}
	}

	/// <summary>
	/// A rotation in the world, then a local translation.
	/// </summary>
	public class Position
	{
		public float[] PositionLocal { get; set; }

		public Matrix RotationMatrixWorld { get; set; } = new Matrix();

		public Position()
			: this(new float[3])
		{
		}

		public Position(float[] positionLocal)
		{
			PositionLocal = positionLocal;
		}

		/// <summary>
		/// Multiplies the rotation, then translates by PositionLocal.
		/// </summary>
		public void ApplyPosition()
		{
			RotationMatrixWorld.Apply();
			GL.Translate(PositionLocal[0], PositionLocal[1], PositionLocal[2]);
		}
	}
}
