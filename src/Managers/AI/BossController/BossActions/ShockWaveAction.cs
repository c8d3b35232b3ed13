/*
 * Sets the ShockWaveOn animation trigger. When the animation raises its event, it takes a shock
 * wave from the pool at the boss's position and configures it with this asset's force, damage,
 * damage type, health type, radius and time. The action ends two seconds after that event.
 * Initialize must create the pool before the first use.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/Thunder")]
public class ShockWaveAction : BossAction
{
    public DamageType DmgType;
    public float BulletForce = 1f;
    public float Dmg = 12f;
    public HealthType HealthType = HealthType.TYPE_HOSTILE;
    public float Radius = 10f;
    public float Time = 2;
    private GameObject parent;

    public ShockWaveAction()
    {
    }

    public override void Initialize()
    {
        createPool(PoolIds.POOLED_SHOCK_WAVE);
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        var animator = parent.GetComponent<Animator>();
        animator.SetTrigger("ShockWaveOn");
        this.parent = parent;
    }

    public override void StopAction()
    {
    }

    IEnumerator actionCoroutine()
    {
        yield return CoroutineUtils.General.WaitFor2000Ms;
        callActionEnded();
    }

    /// <summary>
    /// Every animation event spawns a wave and starts its own 2-second end timer. The event
    /// parameter is ignored.
    /// </summary>
    public override void AnimationEvent(string param)
    {
        GameObject shockWave = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_SHOCK_WAVE);
        var script = shockWave.GetComponent<ShockWave>();
        script.init(BulletForce, Dmg, DmgType, this.HealthType, Radius, Time);
        shockWave.transform.position = parent.transform.position;
        shockWave.SetActive(true);

        LevelController.Instance.StartCoroutine(actionCoroutine());
    }
}
