/*
 * Makes the enemy it sits on an elite while enabled and reverts it when disabled. On enable it
 * grows the object and registers it with LevelInfo. It scales max health by a GameData difficulty
 * multiplier, and damage too if an AIAttackHandler exists. It also swaps the child renderer's
 * material for a fresh elite one and attaches an aura effect and a skull sprite. On disable it
 * shrinks back if an AIHandler was found, restores the saved material, destroys the attachments,
 * and removes this component, so each promotion to elite needs a new component.
 */
using UnityEngine;

public class EliteEnemyHandler : MonoBehaviour
{
	
	private HealthHandler _healthHandler;
	private AttackHandler _attackHandler;
	private Material _initialMaterial;
	private GameObject _skullSprite;
	private GameObject eliteEffect;
	private AIHandler _aiHandler;
	
	private float _damageMultiplier = 3.0f;
	private float _healthMultiplier = 10.0f;

	protected virtual void OnEnable()
	{
		changeScale(1.5f);
		_aiHandler = GetComponent<AIHandler>();
		LevelInfo.Instance.register(gameObject);
		_healthHandler = GetComponent<HealthHandler>();
		float healthMultiplierDifficulty = GameData.Instance.getEliteHealthDifficultyMultiplier();
		// The int cast truncates; for example, 101 max health at a 1.5 multiplier becomes 151.
		_healthHandler.setMaxHealth((int)(_healthHandler.getMaxHealth() * healthMultiplierDifficulty));

		AIAttackHandler aiAttackHandler = GetComponent<AIAttackHandler>();
		if (aiAttackHandler)
		{
			float damageMultiplierDifficultyModifier = GameData.Instance.getEliteDamageDifficultyMultiplier();
			float damageMultiplierDifficultyDefault = GameData.Instance.getDamageDifficultyMultiplier();
			aiAttackHandler.SetDifficultyDamageMultiplier(damageMultiplierDifficultyDefault * damageMultiplierDifficultyModifier);
		}
		
		// The original material is kept so that OnDisable can put it back.
		_initialMaterial = GetComponentInChildren<Renderer>().material;
		GetComponentInChildren<Renderer>().material =
			Instantiate(Resources.Load("EliteMaterial") as Material);

		
		eliteEffect = Instantiate(Resources.Load("Effects/Particles/VFX_Elite_MagicAura_A", typeof(GameObject))) as GameObject;
		eliteEffect.transform.position = transform.position;
		eliteEffect.transform.position += Vector3.up * 0.05f;
		// Parenting makes the aura follow the enemy; it is set 0.05 units up from the enemy's
		// position.
		eliteEffect.transform.parent = transform;

		_skullSprite = Instantiate(Resources.Load("Prefabs/LevelPieces/Objectives/EliteSkullSprite"), transform) as GameObject;

	}

	protected virtual void OnDisable()
	{
		if (_aiHandler)
		{
			changeScale(1 / 1.5f);
		}
		GetComponentInChildren<Renderer>(true).material = _initialMaterial;
		Destroy(eliteEffect);
		Destroy(_skullSprite);
		// Removing the component ends elite status for good; re-enabling the object does not run
		// OnEnable again.
		Destroy(this);
	}

	private void changeScale(float scale)
	{
		//preferring lerping over direct value to avoid completing left with targets scaled less than intended
		float lerpedScaleMod = Mathf.Lerp(1, scale, 0.5f);
		transform.localScale = transform.localScale * lerpedScaleMod;

		BoxCollider boxCollider = GetComponent<BoxCollider>();
		if (boxCollider)
		{
			// Dividing the collider's size and centre y by the scale factor keeps the collider's
			// world height and position while the transform scale changes.
			boxCollider.size = new Vector3(boxCollider.size.x, boxCollider.size.y / lerpedScaleMod,
				boxCollider.size.z);
			boxCollider.center = new Vector3(boxCollider.center.x, boxCollider.center.y / lerpedScaleMod, 
				boxCollider.center.z);
		}
	}
}
