/*
 * While a Player-tagged collider is inside this trigger, swaps the materials of the mesh renderers
 * under Renderers to alpha versions and fades their _Alpha to 0.25 with iTween. On exit it fades
 * back to 1, then restores the cached materials and deactivates ObjectsToDisable, which entering
 * had activated. The two alpha materials are loaded once and shared by all instances. Start must
 * run before any trigger event, since it fills the renderer and material lists that stay
 * index-aligned.
 */
using UnityEngine;
using System.Linq;

public class AlphaFadeTrigger : MonoBehaviour
{
    public GameObject Renderers;
    public BoxCollider ParentCollider;

    [Tooltip("Collection of objects to make invisible when walking around")]
    public GameObject[] ObjectsToDisable;

    private static Material globalMatAlpha;
    private static Material colorizableMatAlpha;

    private System.Collections.Generic.List<MeshRenderer> renderers;
    private System.Collections.Generic.List<Material[]> renderersInitialMaterials;

    private float currentAlphaValue = 1.0f;

    [HideInInspector]
    public float overSizeModificator = 1.0f;

    public void Start()
    {
        if (ParentCollider)
        {
            // Width is the diagonal of a square with side size.x, plus 10 per overSizeModificator.
            // Depth is twice the height but at least size.z. E.g. a size of (10, 4, 12) gives newX
            // ≈ 24.14 and newZ = 12. The box is rotated 45° and centred so it extends forward from
            // the pivot.
            float newX = Mathf.Sqrt(2 * ParentCollider.size.x * ParentCollider.size.x) + overSizeModificator * 10;
            float newZ = ParentCollider.size.y * 2;
            if (newZ < ParentCollider.size.z)
            {
                newZ = ParentCollider.size.z;
            }

            transform.rotation = Quaternion.Euler(0, 45, 0);
            GetComponent<BoxCollider>().size = new Vector3(newX, 1, newZ);
            GetComponent<BoxCollider>().center = new Vector3(0, 0.5f, newZ * 0.5f);
        }

        if (globalMatAlpha == null)
        {
            globalMatAlpha = Resources.Load("GlobalMatAlpha") as Material;
            colorizableMatAlpha = Resources.Load("ColorizableMatAlpha") as Material;
        }

        renderersInitialMaterials = new System.Collections.Generic.List<Material[]>();
        renderers = Renderers.GetComponentsInChildren<MeshRenderer>().ToList();
        //exclude all with name end with Glass


        for (int i = renderers.Count - 1; i >= 0; i--)
        {
            // Walking backward keeps RemoveAt from shifting unvisited entries and skipping any.
            if (renderers[i].name.EndsWith("Glass"))
            {
                renderers.RemoveAt(i);
            }
        }

        for (int i = 0; i < renderers.Count; i++)
        {
            // Caches the original arrays at the same index as their renderer so
            // restoreInitialShaders can put them back.
            renderersInitialMaterials.Add(renderers[i].sharedMaterials);
        }
    }

    void ChangeObjectsToDisable(bool enable)
    {
        for (int i = 0; i < ObjectsToDisable.Length; i++)
        {
            ObjectsToDisable[i].SetActive(enable);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag.Equals("Player"))
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                var materials = renderers[i].materials;
                for (int j = 0; j < renderers[i].materials.Length; j++)
                {
                    // Materials named "Color…" get their own copy of the colorizable alpha
                    // material, keeping their texture offset. All others share globalMatAlpha.
                    if (materials[j].name.StartsWith("Color"))
                    {
                        Vector2 originalOffset = materials[j].GetTextureOffset("_MainTex");
                        materials[j] = new Material(colorizableMatAlpha);
                        materials[j].SetTextureOffset("_MainTex", originalOffset);
                    }
                    else
                    {
                        materials[j] = globalMatAlpha;
                    }
                }

                renderers[i].materials = materials;

                // Stopping any running fade first lets the new one start from currentAlphaValue,
                // so a quick exit and re-enter continues smoothly.
                iTween.Stop(gameObject);
                iTween.ValueTo(gameObject, iTween.Hash("from", currentAlphaValue, "to", 0.25f, "time", 0.5f, "onupdate", "updateAlphaValue", "easetype", iTween.EaseType.easeInOutCubic));
            }
            ChangeObjectsToDisable(true);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag.Equals("Player"))
        {
            iTween.Stop(gameObject);
            // The cached materials return only when this fade completes. A re-entry that stops it
            // keeps the alpha materials in place.
            iTween.ValueTo(gameObject, iTween.Hash("from", currentAlphaValue, "to", 1.0f, "time", 0.5f, "onupdate", "updateAlphaValue", "oncomplete", "restoreInitialShaders", "easetype", iTween.EaseType.easeInOutCubic));
        }
    }

    void restoreInitialShaders()
    {
        for (int i = 0; i < renderers.Count; i++)
        {
            renderers[i].materials = renderersInitialMaterials[i];
        }

        ChangeObjectsToDisable(false);
    }

    void updateAlphaValue(float value)
    {
        currentAlphaValue = value;
        for (int i = 0; i < renderers.Count; i++)
        {
            var materials = renderers[i].materials;
            for (int j = 0; j < renderers[i].materials.Length; j++)
            {
                // Writes the tweened value to every material of every kept renderer.
                renderers[i].materials[j].SetFloat("_Alpha", currentAlphaValue);
            }
        }
    }

}
