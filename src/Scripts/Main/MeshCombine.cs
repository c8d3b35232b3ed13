using UnityEngine;
using System.Collections.Generic;

/* Exposes the properties needed to control the combine operation.
 * Added by the user to an empty GameObject, which is set as the
 * the parent of the meshes to combine. */
[AddComponentMenu("Mesh/Combine Children")]
public class MeshCombine : MonoBehaviour {
    // Call this to begin the combining process

    void Start() {
        // Combined objects sit at identity under this transform, so each child matrix is brought
        // into this object's local space.
        Matrix4x4 myTransform = transform.worldToLocalMatrix;

        Dictionary<Material, List<CombineInstance>> combines = new Dictionary<Material, List<CombineInstance>>();

        // Gather all MeshRenderers + prepare data structure to accommodate all materials
        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer meshRenderer in meshRenderers) {
            foreach (Material material in meshRenderer.sharedMaterials) {
                // Registering every non-null material first lets the lookup below always find a
                // list.
                if (material != null && !combines.ContainsKey(material)) {
                    combines.Add(material, new List<CombineInstance>());
                }
            }
        }

        // Gather all MeshFilters
        MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
        foreach (MeshFilter filter in filters) {
            if (filter.sharedMesh == null) {
                continue;
            }

            Material[] materials = filter.GetComponent<Renderer>().sharedMaterials;
            // Submesh i pairs with material i; surplus submeshes or materials are skipped.
            for (int i = 0; i < filter.sharedMesh.subMeshCount && i < materials.Length; i++) {
                if (materials[i] == null) {
                    continue;
                }

                CombineInstance ci = new CombineInstance();
                ci.mesh = filter.sharedMesh;
                ci.subMeshIndex = i;
                ci.transform = myTransform * filter.transform.localToWorldMatrix;

                combines[materials[i]].Add(ci);
            }

            // The source renderers are hidden, not removed.
            filter.GetComponent<Renderer>().enabled = false;
        }

        foreach (Material m in combines.Keys) {
            GameObject go = new GameObject("Combined mesh");

            go.transform.parent = transform;

            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            MeshFilter filter = go.AddComponent<MeshFilter>();
            // Merges into one submesh using the stored matrices. Reading filter.mesh creates a new
            // mesh owned by this object.
            filter.mesh.CombineMeshes(combines[m].ToArray(), true, true);

            MeshRenderer combinedRenderer = go.AddComponent<MeshRenderer>();
            combinedRenderer.material = m;
        }
    }
}
