// Stand-in for Unity's meshes: vertex, triangle, uv, colour and tangent arrays, one submesh, combined by concatenation; Matrix4x4 with the real formulas.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		/// <summary>
		/// Always 1; Unity's counts the mesh's submeshes.
		/// </summary>
		public int subMeshCount { get { return 1; } }
		public Bounds bounds { get; set; }
		public Mesh() { name = ""; }
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; tangents = new Vector4[0]; }
		/// <summary>
		/// Does nothing; Unity's computes the normals from the triangles.
		/// </summary>
		public void RecalculateNormals() { }
		public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
		/// <summary>
		/// Ignores mergeSubMeshes and subMeshIndex and combines only vertices and triangles,
		/// leaving uv, colours and tangents as they were; Unity's combines those too.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			var verts = new List<Vector3>();
			var tris = new List<int>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh == null) continue;
				foreach (int t in c.mesh.triangles) tris.Add(t + verts.Count);
				foreach (Vector3 v in c.mesh.vertices) verts.Add(useMatrices ? c.transform.MultiplyPoint3x4(v) : v);
			}
			vertices = verts.ToArray();
			triangles = tris.ToArray();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
	}

	public struct Matrix4x4
	{
		// Row-major: m[row * 4 + column].
		float[] cells;
		float[] m { get { return cells ?? (cells = new float[16]); } }
		public float this[int row, int column] { get { return m[row * 4 + column]; } set { m[row * 4 + column] = value; } }

		public static Matrix4x4 identity { get { var r = new Matrix4x4(); r[0, 0] = r[1, 1] = r[2, 2] = r[3, 3] = 1; return r; } }

		public static Matrix4x4 Scale(Vector3 v) { var r = identity; r[0, 0] = v.x; r[1, 1] = v.y; r[2, 2] = v.z; return r; }

		// The matrix of an affine map, read from where it sends the origin and the unit axes.
		internal static Matrix4x4 Affine(System.Func<Vector3, Vector3> map)
		{
			var r = identity;
			Vector3 o = map(Vector3.zero);
			Vector3[] axes = { map(Vector3.right) - o, map(Vector3.up) - o, map(Vector3.forward) - o, o };
			for (int j = 0; j < 4; j++) { r[0, j] = axes[j].x; r[1, j] = axes[j].y; r[2, j] = axes[j].z; }
			return r;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++) r[i, j] += a[i, k] * b[k, j];
			return r;
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3],
				this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3],
				this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3]);
		}
	}
}
