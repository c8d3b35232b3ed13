/*
 * While enabled, enlarges its object by a growth factor and adds a skull sprite as a child. On
 * disable it restores the original scale, removes the sprite and destroys this component, so each
 * enable cycle needs a fresh component.
 */
using UnityEngine;

public class SwarmEnemyHandler : MonoBehaviour
{
    //--------------------------------------------------------------------------------------------------------------
    GameObject _skullSprite;

    Vector3 _orginalScale;
    float _sizeGrowth = 1.2f;
    //--------------------------------------------------------------------------------------------------------------
    void Awake()
    {
    	_orginalScale = transform.localScale;
	}
	void OnEnable()
    {
		setSizeGrowth(_sizeGrowth);
		_skullSprite = Instantiate(Resources.Load("Prefabs/LevelPieces/Objectives/SwarmSkullSprite"),transform) as GameObject;

		// Dividing by the growth cancels the parent's enlargement: with growth 1.2 the sprite
		// keeps the size it would have on the unscaled object.
		_skullSprite.transform.localScale /= _sizeGrowth;
	}
    void OnDisable()
    {
    	transform.localScale = _orginalScale;
		Destroy(_skullSprite);
		Destroy(this);
    }
	//--------------------------------------------------------------------------------------------------------------
	public void setSizeGrowth(float size)
    {
		_sizeGrowth = size;
		transform.localScale = _orginalScale * _sizeGrowth;
	}
}
