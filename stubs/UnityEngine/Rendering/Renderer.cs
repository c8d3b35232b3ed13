// Stand-in for Unity's renderers: they keep their materials, colours and line points (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] shared;
		[NonSerialized] Material[] own;
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Unity computes these bounds from the drawn geometry; here they are only what was last
		/// set, a zero box at the origin by default.
		/// </summary>
		public Bounds bounds { get; set; }
		// Missing art: a blank material stands in for the renderer's own.
		public Material[] sharedMaterials { get { return shared ?? (shared = new[] { new Material((Shader)null) }); } set { shared = value; own = null; } }
		public Material sharedMaterial { get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; } set { sharedMaterials = new[] { value }; } }
		// As in Unity, reading materials gives this renderer its own copies of the shared ones.
		public Material[] materials
		{
			get { return own ?? (own = shared = System.Array.ConvertAll(sharedMaterials, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" })); }
			set { shared = own = value; }
		}
		public Material material { get { return materials.Length > 0 ? materials[0] : null; } set { materials = new[] { value }; } }
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class LineRenderer : Renderer
	{
		List<Vector3> points = new List<Vector3> { Vector3.zero, Vector3.zero };
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public bool useWorldSpace { get; set; } = true;
		public int positionCount
		{
			get { return points.Count; }
			set { while (points.Count < value) points.Add(Vector3.zero); points.RemoveRange(value, points.Count - value); }
		}
		public void SetPosition(int index, Vector3 position) { points[index] = position; }
		public Vector3 GetPosition(int index) { return points[index]; }
		public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < points.Count; i++) points[i] = positions[i]; }
	}

	public class TrailRenderer : Renderer
	{
		public void Clear() { }
	}
}
