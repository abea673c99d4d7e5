/*
 * Reads a shift_jis Metasequoia text file into one Mesh per visible object, then draws and
 * disposes those meshes as a Model. LoadMQO makes one pass over the lines. A Material chunk fills
 * a list that each later object copies, plus a white default at its end. Vertex and face chunks
 * fill the current mesh, and other chunks inside an object are skipped by brace depth. An object's
 * closing brace generates normals and keeps the mesh only if it is visible. The bounding box is
 * built once, after loading, over the kept vertices.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GLSharp
{
	/// <summary>
	/// Options for reading a Metasequoia file.
	/// </summary>
	public class MQOLoadingParams
	{
	}

	/// <summary>
	/// A model read from a Metasequoia (.mqo) text file: a mesh for each visible object.
	/// </summary>
	public class MeshModel : Model
	{
		/// <summary>
		/// Captures a name and its bracketed text, e.g. "col(1 1 1 1)" gives col → "1 1 1 1"; the
		/// value cannot hold ')'.
		/// </summary>
		static readonly Regex Param = new Regex(@"(\w+)\(([^)]*)\)");

		public List<Mesh> Meshes { get; } = new List<Mesh>();

		AABB aabb;

		public MeshModel(string mqoFilePath, string name, float scale, bool displayListEnabled, MQOLoadingParams loadingParams)
		{
			Name = name;
			Lighting = true;
			DisplayListEnabled = displayListEnabled;
			LoadMQO(mqoFilePath, scale);
			// Only visible meshes count; with none the box is all zeros.
			aabb = new AABB(Meshes.SelectMany(mesh => mesh.Vertexes));
		}

		static float[] Floats(string text)
		{
			// A null separator splits on any whitespace; the invariant culture reads '.' as the
			// decimal point in every locale.
			return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
		}

		/// <summary>
		/// A line's name(value) pairs.
		/// </summary>
		static Dictionary<string, string> Params(string line)
		{
			// ToDictionary throws if a line repeats a name.
			return Param.Matches(line).Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
		}

		void LoadMQO(string path, float scale)
		{
			string[] lines = File.ReadAllLines(path, Encoding.GetEncoding("shift_jis"));
			if (lines.Length == 0 || lines[0].Trim() != "Metasequoia Document")
			{
				throw new InvalidDataException(path + " is not a Metasequoia document.");
			}
			List<Material> materials = new List<Material>();
			Mesh mesh = null;
			bool visible = true;
			for (int i = 1; i < lines.Length; ++i)
			{
				string line = lines[i].Trim();
				if (line.StartsWith("Material "))
				{
					// Each chunk loop stops only at a line that is "}"; an unterminated chunk
					// reads past the end and throws.
					for (++i; lines[i].Trim() != "}"; ++i)
					{
						materials.Add(ReadMaterial(lines[i], Path.GetDirectoryName(path)));
					}
				}
				else if (line.StartsWith("Object "))
				{
					mesh = new Mesh();
					mesh.Materials.AddRange(materials);
					// For faces with no material.
					mesh.Materials.Add(Material.GetWhiteDefaultMaterial());
					// Visibility defaults to true for each object without a visible line.
					visible = true;
				}
				else if (mesh != null && line.StartsWith("visible "))
				{
					// Any value but "0" keeps the object, e.g. "visible 15".
					visible = line.Substring(8).Trim() != "0";
				}
				else if (mesh != null && line.StartsWith("vertex "))
				{
					for (++i; lines[i].Trim() != "}"; ++i)
					{
						mesh.Vertexes.Add(Vector.GetScaled(Floats(lines[i]), scale));
					}
				}
				else if (mesh != null && line.StartsWith("face "))
				{
					for (++i; lines[i].Trim() != "}"; ++i)
					{
						ReadFace(lines[i], mesh);
					}
				}
				else if (mesh != null && line.EndsWith("{"))
				{
					// A chunk this loader does not read: skip to its end.
					for (int depth = 1; depth > 0; )
					{
						string inner = lines[++i].Trim();
						// Nested opening lines raise the depth and bare "}" lines lower it, so "a
						// {", "b {", "}", "}" ends at the fourth line.
						depth += inner.EndsWith("{") ? 1 : inner == "}" ? -1 : 0;
					}
				}
				else if (mesh != null && line == "}")
				{
					if (visible)
					{
						mesh.GenNormals();
						Meshes.Add(mesh);
					}
					// With mesh null, object-level lines outside an object are ignored.
					mesh = null;
				}
			}
		}

		static Material ReadMaterial(string line, string folder)
		{
			string name = Regex.Match(line, "\"([^\"]*)\"").Groups[1].Value;
			Dictionary<string, string> p = Params(line);
			Func<string, float, float> value = (key, otherwise) =>
				p.ContainsKey(key) ? Floats(p[key])[0] : otherwise;
			// A missing col is opaque white; channels are truncated, e.g. 0.5 gives 127.
			float[] col = p.ContainsKey("col") ? Floats(p["col"]) : new float[] { 1, 1, 1, 1 };
			Material material = new Material(name,
				Color.FromArgb((int)(col[0] * 255), (int)(col[1] * 255), (int)(col[2] * 255)), col[3],
				value("dif", 0.8f), value("amb", 0.6f), value("emi", 0), value("spc", 0), value("power", 5));
			if (p.ContainsKey("tex"))
			{
				// The texture path is taken relative to the file's folder.
				material.textureFile = Path.Combine(folder, p["tex"].Trim('"'));
			}
			return material;
		}

		/// <summary>
		/// Reads a face of 3 or 4 vertices, its order reversed: Metasequoia's fronts run clockwise.
		/// </summary>
		static void ReadFace(string line, Mesh mesh)
		{
			Dictionary<string, string> p = Params(line);
			int[] index = Floats(p["V"]).Select(f => (int)f).ToArray();
			if (index.Length < 3 || index.Length > 4)
			{
				return;
			}
			Primitive primitive = new Primitive();
			primitive.vertexIndex = index.Reverse().ToArray();
			int material = p.ContainsKey("M") ? int.Parse(p["M"].Trim()) : -1;
			// A missing or out-of-range M picks the last material, the white default; e.g. with 2
			// materials, Count is 3 and M(5) gives 2.
			primitive.material = material < 0 || material >= mesh.Materials.Count ? mesh.Materials.Count - 1 : material;
			if (p.ContainsKey("UV"))
			{
				// Metasequoia's v runs down the image; GL's runs up.
				float[] uv = Floats(p["UV"]);
				// The pairs are reversed too, so they stay matched to the reversed vertices; e.g.
				// (0.2, 0.3) becomes (0.2, 0.7).
				primitive.uv = Enumerable.Range(0, index.Length)
					.Select(k => new float[] { uv[2 * k], 1 - uv[2 * k + 1] }).Reverse().ToArray();
			}
			mesh.Primitives.Add(primitive);
		}

		public override void Draw(IRenderingParams renderingParams)
		{
			foreach (Mesh mesh in Meshes)
			{
				mesh.Draw(renderingParams);
			}
		}

		public override void Draw2D(IRenderingParams renderingParams)
		{
		}

		public override AABB AABB
		{
			get { return aabb; }
		}

		public override void Dispose()
		{
			// The display list is freed first, then each mesh's material textures.
			base.Dispose();
			foreach (Mesh mesh in Meshes)
			{
				mesh.Dispose();
			}
		}
	}
}
