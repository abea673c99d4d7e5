/*
 * Checks the mesh code without drawing. An inline .mqo file is loaded to test scaling, face order,
 * normals, material terms and the bounding box. TessellationSample's mesh is checked for
 * odd-winding coverage with a point-in-triangle test, and back-face generation and glyph
 * tessellation are checked by counting faces.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;

using Xunit;

namespace GLSharp.Tests
{
	public class MeshTests
	{
		/// <summary>
		/// One material and two objects. The second has visible 0 and must not be loaded.
		/// </summary>
		const string Mqo = @"Metasequoia Document
Format Text Ver 1.0

Material 1 {
	""skin"" col(1.000 0.500 0.000 1.000) dif(0.800) amb(0.400) emi(0.200) spc(0.300) power(12.00)
}
Object ""shown"" {
	visible 15
	vertex 5 {
		0 0 0
		1 0 0
		1 1 0
		0 1 0
		0 0 -2
	}
	face 2 {
		4 V(0 3 2 1) M(0)
		3 V(0 1 4) M(0)
	}
}
Object ""hidden"" {
	visible 0
	vertex 1 {
		9 9 9
	}
}
Eof
";

		[Fact]
		public void LoadsVisibleObjectsScaledWithFacesReversedAndMaterialTerms()
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, Mqo);
			// A scale of 2 turns vertex (1,1,0) into (2,2,0).
			MeshModel model = new MeshModel(path, "test", 2, false, new MQOLoadingParams());
			File.Delete(path);

			Mesh mesh = Assert.Single(model.Meshes);
			Assert.Equal(new float[] { 2, 2, 0 }, mesh.Vertexes[2]);
			// Face V(0 3 2 1) is loaded as 1 2 3 0, and V(0 1 4) as 4 1 0.
			Assert.Equal(new[] { 1, 2, 3, 0 }, mesh.Primitives[0].vertexIndex);
			Assert.Equal(new[] { 4, 1, 0 }, mesh.Primitives[1].vertexIndex);
			// Reversed, the quad faces +z.
			Assert.Equal(new float[] { 0, 0, 1 }, mesh.Primitives[0].normal);

			Material skin = mesh.Materials[mesh.Primitives[0].material];
			// Each term is col times its factor: (1,0.5,0) times 0.8 gives (0.8,0.4,0), with alpha
			// 1. Specular is a grey 0.3 and is not tinted. Rounding hides float error.
			Assert.Equal(new[] { 0.8f, 0.4f, 0, 1 }, skin.diffuse.Select(f => (float)Math.Round(f, 2)));
			Assert.Equal(new[] { 0.4f, 0.2f, 0, 1 }, skin.ambient.Select(f => (float)Math.Round(f, 2)));
			Assert.Equal(new[] { 0.2f, 0.1f, 0, 1 }, skin.emission.Select(f => (float)Math.Round(f, 2)));
			Assert.Equal(new[] { 0.3f, 0.3f, 0.3f, 1 }, skin.specular);
			Assert.Equal(12, skin.shininess);

			// Z of -2 scaled by 2 gives -4. The hidden object's (9,9,9) is not counted.
			Assert.Equal(new float[] { 0, 0, -4 }, model.AABB.min);
			Assert.Equal(new float[] { 2, 2, 0 }, model.AABB.max);
			Assert.Equal(new float[] { 1, 1, -2 }, model.AABB.center);
		}

		/// <summary>
		/// How many of the triangles that face +z cover the point.
		/// </summary>
		static int Cover(Mesh mesh, double x, double y)
		{
			// Only the first three indices of each +z triangle are used.
			return mesh.Primitives.Where(p => p.normal[2] > 0).Count(p =>
			{
				float[] a = mesh.Vertexes[p.vertexIndex[0]], b = mesh.Vertexes[p.vertexIndex[1]], c = mesh.Vertexes[p.vertexIndex[2]];
				// The 2D cross product of edge u→v with the point is positive when the point lies
				// left of the edge.
				Func<float[], float[], double> side = (u, v) => (v[0] - u[0]) * (y - u[1]) - (v[1] - u[1]) * (x - u[0]);
				// Counter-clockwise triangles: the point is left of every edge.
				return side(a, b) > 0 && side(b, c) > 0 && side(c, a) > 0;
			});
		}

		[Fact]
		public void OddWindingFillsWhatOneOrThreeContoursCover()
		{
			// TessellationSample's own square, star and polygon.
			MethodInfo gen = typeof(TessellationSample).GetMethod("GenTessTestMesh", BindingFlags.NonPublic | BindingFlags.Instance);
			Mesh mesh = (Mesh)gen.Invoke(new TessellationSample(), new object[] { 8, 7.0, new Material("m", Color.Blue, 1) });

			// An answer of exactly 1 means one triangle covers the point, so filled regions do not
			// overlap.
			Assert.Equal(1, Cover(mesh, 6.5, 6));
			Assert.Equal(0, Cover(mesh, 5.5, 0.05));
			Assert.Equal(1, Cover(mesh, 0.5, 0.5));
			// The back faces come with the fronts, facing the other way.
			Assert.Equal(mesh.Primitives.Count / 2, mesh.Primitives.Count(p => p.normal[2] < 0));
		}

		[Fact]
		public void BackFacesReverseTheOrderAndTheNormal()
		{
			Mesh mesh = new Mesh();
			mesh.Vertexes.AddRange(new[] { new float[] { 0, 0, 0 }, new float[] { 1, 0, 0 }, new float[] { 0, 1, 0 } });
			mesh.Primitives.Add(new Primitive { vertexIndex = new[] { 0, 1, 2 } });
			mesh.GenNormals();
			// A single counter-clockwise triangle gets a +z normal. The back face is appended
			// after it, with its order reversed.
			mesh.CreateBackFace();

			Assert.Equal(new float[] { 0, 0, 1 }, mesh.Primitives[0].normal);
			Assert.Equal(new float[] { 0, 0, -1 }, mesh.Primitives[1].normal);
			Assert.Equal(new[] { 2, 1, 0 }, mesh.Primitives[1].vertexIndex);
		}

		[Fact]
		public void GlyphMeshHasFrontAndBackFacesAndAnAdvance()
		{
			GlyphMetricsFloat gmf = new GlyphMetricsFloat();
			Mesh mesh = Ui.Run(() => OutlineFontTessellator.Tessellate(Ui.Host.Context.HDC,
				new Font("ＭＳ 明朝", 1.0f, FontStyle.Bold), 4, 1, 'あ', Material.GetWhiteDefaultMaterial(), ref gmf));

			// Faces are counted whose vertices all lie on the z = 0 front plane or the z = -1 back
			// plane. Equal counts mean each front face has its back.
			Func<float, int> facesAt = z => mesh.Primitives.Count(p => p.vertexIndex.All(i => mesh.Vertexes[i][2] == z));
			Assert.True(facesAt(0) > 10);
			Assert.Equal(facesAt(0), facesAt(-1));
			Assert.InRange(gmf.gmfCellIncX, 2, 6);
			Assert.InRange(gmf.gmfBlackBoxY, 1, 4);
		}
	}
}
