// Stand-in for Unity's LayerMask: Unity's built-in layers and, from 8 on, the layers the scripts name (TerrainPlane is 8, the floor that ProximityExploder's numbers name).
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct LayerMask
	{
		[SerializeField] int m_Mask;
		public static readonly string[] layerNames = new string[32];
		/// <summary>
		/// The layer names are fixed in this stub, while Unity reads them from the project's Tags
		/// and Layers settings.
		/// </summary>
		static LayerMask() { new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "TerrainPlane", "Enemy", "Player", "ColliderPlayerOnly",
				"ColliderTerrainOnly", "InvisibleCollider", "RobotFriend" }.CopyTo(layerNames, 0); }
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int mask) { return new LayerMask { m_Mask = mask }; }
		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? layerNames[layer] ?? "" : ""; }
		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(layerNames, layerName); }
		public static int GetMask(params string[] names)
		{
			int mask = 0;
			foreach (string n in names) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
			return mask;
		}
	}
}
