/*
 * Runs the configured status effects for one object. Awake creates each effect's visual as a
 * hidden child. applyStatusEffect starts an effect and either disables attack, movement and AI or,
 * for a frozen boss, slows it. Update deals damage over time for active effects and, once one runs
 * out, hides its visual and calls effectEnded, which restores what was changed. reset ends every
 * effect the same way.
 */
using UnityEngine;

public class StatusEffectHandler : MonoBehaviour, IResetable
{
	public StatusEffect[] effects;

	private AttackHandler attackHandler;
	private MovementHandler movementHandler;
	private HealthHandler healthHandler;
	private AIHandler aiHandler;

	/// <summary>
	/// Last attacker passed to applyStatusEffect; damage from every active effect is credited to
	/// it.
	/// </summary>
	private GameObject _attacker;

	void Start()
	{
		attackHandler = GetComponent<AttackHandler>();
		movementHandler = GetComponent<MovementHandler>();
		aiHandler = GetComponent<AIHandler>();
		healthHandler = GetComponent<HealthHandler>();
	}

	void Awake()
	{
		foreach (StatusEffect effect in effects)
		{
			if (effect.effectPrefab)
			{
				if (effect.id == StatusEffectIds.STATUS_FROZEN)
				{
					// Instantiate without setting parent or rotating, will be set after in same frame and just scaling here
					effect.effect = Object.Instantiate(effect.effectPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero));

					// Calculate height based on bounds
					SkinnedMeshRenderer renderer = transform.GetComponentInChildren<SkinnedMeshRenderer>();
					if (renderer)
					{
						Vector3 relativeScale = effect.effect.transform.localScale;
						// Sized from the skinned mesh: extents (0.5, 1, 0.5) give factors (0.6,
						// 0.6, 0.6), with the height halved.
						Vector3 targetExtents = renderer.bounds.extents * 1.2f;

						effect.effect.transform.localScale = new Vector3(relativeScale.x * targetExtents.x, relativeScale.y * targetExtents.y * 0.5f, relativeScale.z * targetExtents.z);
					}
				}
				else
				{
					effect.effect = Instantiate(effect.effectPrefab, Vector3.zero, Quaternion.LookRotation(Vector3.up));
				}

				// worldPositionStays false keeps the local values, so offset and scale apply
				// relative to this object.
				effect.effect.transform.SetParent(transform, false);
				effect.effect.transform.localPosition = effect.offset;
				effect.effect.transform.localScale = new Vector3(effect.effect.transform.localScale.x * effect.scale.x, effect.effect.transform.localScale.y * effect.scale.y, effect.effect.transform.localScale.z * effect.scale.z);
				effect.effect.SetActive(false);
			}
		}
	}

	private void applySlowdownEffect(float slowdownFactor)
	{
		// A factor of 0 means no slowdown and also avoids dividing by zero.
		if (slowdownFactor == 0)
			return;

		if (movementHandler)
		{
			// Dividing by 2 halves speeds; effectEnded passes 1/2, which doubles them back.
			movementHandler.speed /= slowdownFactor;
		}

		Animation animation = GetComponent<Animation>();
		foreach (AnimationState animationState in animation)
		{
			animationState.speed /= slowdownFactor;
		}
	}

	public StatusEffect getEffect(StatusEffectIds id)
	{
		foreach (StatusEffect effect in effects)
		{
			if (effect.id == id)
			{
				return effect;
			}
		}
		return null;
	}

	public void applyStatusEffect(StatusEffectIds id, float duration, float dps = 0f, GameObject attacker = null)
	{
		// Overwritten on every call, even when the effect id is not configured.
		_attacker = attacker;

		StatusEffect effect = getEffect(id);
		if (effect == null)
		{
			return; //the effect is not found
		}

		if (effect.effect)
		{
			effect.effect.SetActive(true);
		}
		effect.start(duration, dps);
		switch (effect.id)
		{
			case StatusEffectIds.STATUS_STUNNED:
			case StatusEffectIds.STATUS_STAGGERED:
			case StatusEffectIds.STATUS_FROZEN:
				// Scale movement speed instead of stopping with freeze, since boss enemies depend on movement
				if (effect.id == StatusEffectIds.STATUS_FROZEN && GetComponent<BossEnemyHandler>())
				{
					// Applied only while no slowdown is active, so repeated freezes do not stack.
					if (effect.slowdownFactor == 0)
					{
						effect.slowdownFactor = 2f;
						applySlowdownEffect(effect.slowdownFactor);
					}
				}
				else
				{
					// For regular enemies, stop attacking and movement
					if (attackHandler)
					{
						attackHandler.enabled = false;
						// Stopping its coroutines also cancels any pending delayed attack.
						attackHandler.StopAllCoroutines();
					}
					if (movementHandler)
					{
						movementHandler.enabled = false;
					}
					if (aiHandler)
					{
						aiHandler.stopAnimation();
						aiHandler.enabled = false;
					}
				}

				break;
		}
	}

	public bool isEffectActive(StatusEffectIds id)
	{
		StatusEffect effect = getEffect(id);
		if (effect == null)
		{
			return false;
		}
		return effect.isActive();
	}

	public bool hasActiveEffect()
	{
		foreach (StatusEffect effect in effects)
		{
			if (effect.isActive())
			{
				return true;
			}
		}
		return false;
	}

	public void effectEnded(StatusEffectIds effect)
	{
		switch (effect)
		{
			case StatusEffectIds.STATUS_STUNNED:
			case StatusEffectIds.STATUS_STAGGERED:
			case StatusEffectIds.STATUS_FROZEN:
				if (attackHandler)
				{
					attackHandler.enabled = true;
				}
				if (movementHandler)
				{
					movementHandler.enabled = true;
				}
				if (aiHandler)
				{
					aiHandler.startAnimation();
					aiHandler.enabled = true;
				}

				if (effect == StatusEffectIds.STATUS_FROZEN)
				{
					StatusEffect statusEffect = getEffect(effect);
					if (statusEffect != null && statusEffect.slowdownFactor != 0)
					{
						// Undoes the boss slowdown and marks it cleared so the next freeze can
						// apply it again.
						applySlowdownEffect(1f / statusEffect.slowdownFactor);
						statusEffect.slowdownFactor = 0;
					}
				}

				break;
		}

	}

	private void Update()
	{
		if (aiHandler == null)
		{
			// Looked up again each frame while missing.
			aiHandler = GetComponent<AIHandler>();
		}

		foreach (StatusEffect effect in effects)
		{
			if (healthHandler && healthHandler.isDead())
			{
				// Ending every effect on death lets the branch below run effectEnded once for each
				// effect still marked shouldFinish.
				effect.end();
			}

			if (effect.isActive())
			{
				float dps = effect.getTotalDps();
				if (healthHandler && dps > 0)
				{
					// Attribute as kill by selected weapon if played by player
					string weaponIdString = string.Empty;
					if (_attacker == LevelController.Instance.player)
						weaponIdString = GameData.Instance.getActiveWeapon().id.ToString();

					// Damage per frame, e.g. 7.5 dps at 0.02 s per frame gives 0.15.
					healthHandler.getHit(Vector3.zero, dps * Time.deltaTime, effect.damageType, _attacker, false, weaponIdString, WeaponIds.NOT_SET);
				}
			}
			else if (effect.shouldFinish) // effect just ended
			{
				effect.shouldFinish = false;

				if (effect.effect)
				{
					effect.effect.SetActive(false);
				}

				effectEnded(effect.id);
			}
		}
	}

	public void reset()
	{
		foreach (StatusEffect effect in effects)
		{
			effect.end();
			effect.shouldFinish = false;

			if (effect.effect)
			{
				effect.effect.SetActive(false);
			}

			// Runs for every effect, so reset re-enables the handlers even when nothing was
			// active.
			effectEnded(effect.id);
		}
	}
}
