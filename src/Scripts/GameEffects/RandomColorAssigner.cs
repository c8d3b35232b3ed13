/*
 * Gives each spawned object one random colour row by shifting the main texture offset of every
 * material whose name starts with "Color". All matching materials on the object and its children
 * share the same row.
 */
using UnityEngine;

public class RandomColorAssigner : MonoBehaviour
{
    public void Start()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();

        // Random.Range with integers excludes 16, so rows run from 0 to 15. For example, a roll of
        // 5 gives an offset of 0.3125.
        float offsetY = 0.0625f * Random.Range(0, 16); //Texture main is 16 by 16 so we cut it between 
        for (int rendererIndex = 0; rendererIndex < renderers.Length; rendererIndex++)
        {
            // Renderer.materials returns this renderer's own material instances, so changing the
            // offset does not touch other objects.
            for (int materialIIndex = 0; materialIIndex < renderers[rendererIndex].materials.Length; materialIIndex++)
            {
                Material currentMaterial = renderers[rendererIndex].materials[materialIIndex];
                if (currentMaterial.name.StartsWith("Color"))
                {
                    currentMaterial.SetTextureOffset("_MainTex", new Vector2(0f, offsetY));
                }
            }
        }
    }
}
