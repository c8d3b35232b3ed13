/*
 * Expanding shock wave. init sets the damage values, tunes particle speed and lifetime to the
 * expansion, then tweens the object with iTween from its Awake scale to radius over time and
 * destroys it on completion. Each object it touches by trigger or collision that has a live
 * HealthHandler of a type other than the one given to init takes a hit.
 */
using UnityEngine;
using System.Collections;

public class ShockWave : MonoBehaviour
{
	public Vector3 startScale { get; private set; }
	private DamageType _damageType;
	private HealthType type;

	public ParticleSystem[] scaleableParticles;

	private float damage;
	private float BulletForce;
	private float radius;
	private float time;

  private void Awake()
  {
    startScale = transform.localScale;
  }

  public void OnComplete()
	{
		Destroy(gameObject);
	}

	public void init(float bulletForce, float damage, DamageType type, HealthType healthType, float radius, float time)
	{
		this.time = time;
		this.radius = radius;
		if(scaleableParticles != null)
		{
			for(var i = 0; i < scaleableParticles.Length; i++)
			{
				// Speed is radius over time, lowered by 5% for each later system: radius 10 and
				// time 2 give 5, 4.75, 4.5.
				scaleableParticles[i].startSpeed = (radius/time) * (1 - i*0.05f);
				scaleableParticles[i].startLifetime = time;
			}
		}
		this.damage = damage;
		BulletForce = bulletForce;
		_damageType = type;
		this.type = healthType;
		transform.localScale = startScale;

		var options = new Hashtable();
			options.Add("easeType", "Linear");
			options.Add("scale", new Vector3(radius, radius, radius));
			options.Add("time", time);
			options.Add("oncomplete", "OnComplete");

		iTween.ScaleTo( gameObject, options );
	}

	protected virtual float getDmgModifier(GameObject target) {
		return 1;
	}

	protected virtual void collidedWith(GameObject obj) {
		HealthType type = HealthType.TYPE_NONE;
		HealthHandler h = obj.GetComponent<HealthHandler>();
		if (h) {
			type = h.type;
			if (type != this.type) {
				float multiplier = getDmgModifier(obj);
				// The switch to critical is stored in _damageType, so later hits from this wave
				// stay critical.
				if(multiplier > 1.1f && _damageType == DamageType.TYPE_DEFAULT) {
					_damageType = DamageType.TYPE_CRITICAL;
				}

				if(!h.isDead()) {
					if(BulletForce < 1) {
						BulletForce = 1;
					}
					h.getHit(transform.forward * BulletForce*500, damage*multiplier, _damageType, null, false, string.Empty, WeaponIds.NOT_SET);
				}
			}
		}
	}

	void OnTriggerEnter(Collider other) {
		collidedWith(other.gameObject);
	}

	void OnCollisionEnter(Collision other) {
		collidedWith(other.gameObject);
	}
}
