using System;
using System.Collections.Generic;

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
	/// <summary>
	/// One polygon of a mesh.
	/// </summary>
	public class Primitive
	{
		/// <summary>Index into the mesh's Materials.</summary>
		public int material;
		public int[] vertexIndex;
		/// <summary>Texture coordinates, one pair a vertex; may be null.</summary>
		public float[][] uv;
		public float[] normal;
	}

	/// <summary>
	/// Vertices, materials and the polygons that use them.
	/// </summary>
	public class Mesh : IDisposable
	{
		public List<float[]> Vertexes { get; } = new List<float[]>();
		public List<Material> Materials { get; } = new List<Material>();
		public List<Primitive> Primitives { get; } = new List<Primitive>();

		Vector3 VertexAt(int index)
		{
			float[] v = Vertexes[index];
			return new Vector3(v[0], v[1], v[2]);
		}

		/// <summary>
		/// Gives each primitive its face normal, by its counter-clockwise front.
		/// </summary>
		public void GenNormals()
		{
			foreach (Primitive p in Primitives)
			{
				Vector3 a = VertexAt(p.vertexIndex[0]);
				Vector3 n = Vector3.Normalize(Vector3.Cross(VertexAt(p.vertexIndex[1]) - a, VertexAt(p.vertexIndex[2]) - a));
				p.normal = new float[] { n.X, n.Y, n.Z };
			}
		}

		/// <summary>
		/// Adds each primitive again, its vertex order and normal reversed, so that it shows from
		/// behind under back-face culling.
		/// </summary>
		public void CreateBackFace()
		{
			foreach (Primitive p in Primitives.ToArray())
			{
				Primitive back = new Primitive();
				back.material = p.material;
				back.vertexIndex = (int[])p.vertexIndex.Clone();
				Array.Reverse(back.vertexIndex);
				if (p.uv != null)
				{
					back.uv = (float[][])p.uv.Clone();
					Array.Reverse(back.uv);
				}
				if (p.normal != null)
				{
					back.normal = Vector.GetScaled(p.normal, -1);
				}
				Primitives.Add(back);
			}
		}

		/// <summary>
		/// Draws each primitive with its material applied.
		/// </summary>
		public void Draw(IRenderingParams renderingParams)
		{
			int applied = -1;
			foreach (Primitive p in Primitives)
			{
				if (p.material != applied)
				{
					Materials[p.material].Apply();
					applied = p.material;
				}
				DrawPrimitive(p);
			}
		}

		/// <summary>
		/// Draws a primitive's normal, uv and vertices, in whatever material is applied.
		/// </summary>
		internal void DrawPrimitive(Primitive p)
		{
			GL.Begin(PrimitiveType.Polygon);
			if (p.normal != null)
			{
				GL.Normal3(p.normal);
			}
			for (int i = 0; i < p.vertexIndex.Length; ++i)
			{
				if (p.uv != null)
				{
					GL.TexCoord2(p.uv[i]);
				}
				GL.Vertex3(Vertexes[p.vertexIndex[i]]);
			}
			GL.End();
		}

		/// <summary>
		/// Frees its materials' textures; the context must be current.
		/// </summary>
		public void Dispose()
		{
			foreach (Material m in Materials)
			{
				m.Dispose();
			}
		}
	}

	/// <summary>
	/// Something placed in a scene and drawn there.
	/// </summary>
	public abstract class Model : IDisposable
	{
		DisplayList displayList;

		public string Name { get; set; }

		public bool Lighting { get; set; }

		/// <summary>
		/// Whether Draw is compiled once into a display list.
		/// </summary>
		public bool DisplayListEnabled { get; set; }

		public Position Position { get; } = new Position();

		public abstract void Draw(IRenderingParams renderingParams);

		public abstract void Draw2D(IRenderingParams renderingParams);

		public abstract AABB AABB { get; }

		public virtual bool Selectable
		{
			get { return false; }
		}

		/// <summary>
		/// Draws at its position, with lighting on or off as Lighting says.
		/// </summary>
		public void DrawScene(IRenderingParams renderingParams)
		{
			GL.PushMatrix();
			Position.ApplyPosition();
			if (Lighting)
			{
				GL.Enable(EnableCap.Lighting);
			}
			else
			{
				GL.Disable(EnableCap.Lighting);
			}
			if (!DisplayListEnabled)
			{
				Draw(renderingParams);
			}
			else
			{
				if (displayList == null)
				{
					displayList = new DisplayList(Name);
					displayList.NewList(ListMode.Compile);
					Draw(renderingParams);
					displayList.EndList();
				}
				displayList.CallList();
			}
			GL.PopMatrix();
		}

		public virtual void Dispose()
		{
			if (displayList != null)
			{
				displayList.Dispose();
				displayList = null;
			}
		}
	}
}
