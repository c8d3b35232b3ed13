/*
 * Holds scale, weight and child-spawning settings for a decoration. Its own logic runs at Start
 * and switches off every collider on itself and its children when its x scale falls below
 * minColliderScale.
 */
using UnityEngine;

public class DecoPiece : MonoBehaviour
{
    //--------------------------------------------------------------------------------------------------------------
    public float minScale, maxScale;
    [Tooltip("If scale is set smaller than this, collider is disabled if there is one")]
	public float minColliderScale; // If scale is set smaller than this, collider is disabled if there is one

    [Tooltip("The effect of this value depends on the weights of other deco pieces")]
    public float weight;

    [Tooltip("If you add child objects with colliders, this piece should also have a collider. Otherwise we might spawn collectibles in unreachable locations.")]
    public DecoPiece[] childObjects;
    public int maxChildren;
    public int maxChildDepth; // Max depth for child objects
    public float childDistance; // Distance from center

    //--------------------------------------------------------------------------------------------------------------
    void Start()
    {
    	float upperMostPoint = 0.0f;

    	Collider[] colliders = GetComponentsInChildren<Collider>();
        // Only the local x scale is compared. GetComponentsInChildren also returns colliders on
        // this object itself.
        if (transform.localScale.x < minColliderScale && colliders != null)
        {
        	for (int i = 0; i < colliders.Length; i++)
        	 {
            	colliders[i].enabled = false;
            	if (colliders[i].bounds.max.y > upperMostPoint) upperMostPoint = colliders[i].bounds.max.y;
            }
        }
	}
    //--------------------------------------------------------------------------------------------------------------
}
