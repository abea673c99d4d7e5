using System;
using System.Drawing;

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
	public enum ProjectionMode { Perspective, Orthographic }

	/// <summary>
	/// An eye looking at a center, with its projection and the navigation of the scenes.
	/// </summary>
	public class Camera
	{
		/// <summary>Vertical field of view, degrees.</summary>
		public double fovy = 45;
		public double zNear = 1;
		public double zFar = 1000;
		/// <summary>Height of the orthographic view.</summary>
		public double orthoHeight = 10;

		double aspect = 1;
		Vector3d eye, center, up;

		public Camera(float eyeX, float eyeY, float eyeZ,
			float centerX, float centerY, float centerZ,
			float upX, float upY, float upZ)
		{
			eye = new Vector3d(eyeX, eyeY, eyeZ);
			center = new Vector3d(centerX, centerY, centerZ);
			up = new Vector3d(upX, upY, upZ);
			ProjectionMode = ProjectionMode.Perspective;
		}

		public ProjectionMode ProjectionMode { get; set; }

		public void SetAspect(Size size)
		{
			aspect = size.Height > 0 ? (double)size.Width / size.Height : 1.0;
		}

		/// <summary>
		/// Sets orthoHeight, and the fovy that shows that height at the eye's distance.
		/// </summary>
		public void SetFovyFromOrthoHeight(double height)
		{
			orthoHeight = height;
			SetFovyFromOrthoHeight();
		}

		public void SetFovyFromOrthoHeight()
		{
			fovy = 2.0 * Math.Atan(orthoHeight / 2.0 / GetDistanceFromCenter()) * 180.0 / Math.PI;
		}

		/// <summary>
		/// Multiplies the projection onto the current matrix.
		/// </summary>
		public void ApplyProjection()
		{
			Matrix4d m = ProjectionMode == ProjectionMode.Perspective
				? Matrix4d.CreatePerspectiveFieldOfView(fovy * Math.PI / 180.0, aspect, zNear, zFar)
				: Matrix4d.CreateOrthographic(orthoHeight * aspect, orthoHeight, zNear, zFar);
			GL.MultMatrix(ref m);
		}

		/// <summary>
		/// Multiplies the look-at matrix onto the current matrix.
		/// </summary>
		public void ApplyView()
		{
			Matrix4d m = Matrix4d.LookAt(eye, center, up);
			GL.MultMatrix(ref m);
		}

		public float GetDistanceFromCenter()
		{
			return (float)(eye - center).Length;
		}

		Vector3d Forward
		{
			get { return Vector3d.Normalize(center - eye); }
		}

		Vector3d Right
		{
			get { return Vector3d.Normalize(Vector3d.Cross(Forward, up)); }
		}

		/// <summary>
		/// Moves eye and center together so that the scene moves by (x, y, z) in view coordinates.
		/// </summary>
		public void TranslateOnViewWithCenter(float x, float y, float z)
		{
			Vector3d right = Right;
			Vector3d move = Forward * z - right * x - Vector3d.Cross(right, Forward) * y;
			eye += move;
			center += move;
		}

		static Vector3d Rotate(Vector3d v, Vector3d axis, double degrees)
		{
			return Vector3d.Transform(v, Quaterniond.FromAxisAngle(axis, degrees * Math.PI / 180.0));
		}

		/// <summary>
		/// Orbits the eye round the center about the up axis; the scene turns the way of a drag.
		/// </summary>
		public void RotateH(float degrees)
		{
			eye = center + Rotate(eye - center, up, -degrees);
		}

		/// <summary>
		/// Orbits the eye round the center about the right axis.
		/// </summary>
		public void RotateV(float degrees)
		{
			Vector3d right = Right;
			eye = center + Rotate(eye - center, right, degrees);
			up = Rotate(up, right, degrees);
		}

		/// <summary>
		/// Rolls the up vector about the view axis.
		/// </summary>
		public void RotateC(float degrees)
		{
			up = Rotate(up, Forward, -degrees);
		}

		/// <summary>
		/// Divides the distance to the center (and orthoHeight) by factor: above 1 comes closer.
		/// </summary>
		public void Zoom(float factor)
		{
			eye = center + (eye - center) / factor;
			orthoHeight /= factor;
		}
	}
}
