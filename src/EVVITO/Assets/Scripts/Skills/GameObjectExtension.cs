/*
 * Walks the children depth first: SetLayerRecursively sets the layer on the object and every
 * descendant, and FindDeepChild returns the first descendant with the name, or null.
 */
using UnityEngine;

public static class GameObjectExtension
{
    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }

    public static Transform FindDeepChild(this Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
            {
                return child;
            }
            // A match deep under an earlier child wins over a later sibling with the same name.
            Transform found = child.FindDeepChild(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
