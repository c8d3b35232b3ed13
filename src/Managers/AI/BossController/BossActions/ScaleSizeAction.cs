/*
 * Scales the boss by the Scale factor with an iTween over one second, then reports that the action
 * ended after AnimationTime seconds, a delay timed separately from the tween.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/ScaleSizeAction")]
public class ScaleSizeAction : BossAction
{
    public float Scale = 1.5f;
    public float AnimationTime = 1f;

    public ScaleSizeAction()
    {
    }

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        // Multiplies the current local scale, so repeated runs compound: 1.5 applied twice gives
        // 2.25.
        Vector3 scale = parent.transform.localScale * Scale;

        iTween.ScaleTo(parent, iTween.Hash("easeType", iTween.EaseType.easeOutSine, "scale", scale, "time", 1f, "islocal",
            true, "delay", 0.02f));

        LevelController.Instance.StartCoroutine(delayedScaleCompleted());
    }

    IEnumerator delayedScaleCompleted()
    {
        yield return new WaitForSeconds(AnimationTime);
        callActionEnded();
    }

    public override void AnimationEvent(string param)
    {
    }

    public override void StopAction()
    {
    }
}
