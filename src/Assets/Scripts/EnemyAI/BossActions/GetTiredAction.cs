/*
 * Boss stun state that plays the tired animation and shows a confused effect on the boss for
 * TimeSeconds, then ends. The effect is created once under the "Spine4" bone on the first start
 * and reused afterward. iTween grows it over half a second at the start and shrinks it over half a
 * second at the end. The whole action lasts TimeSeconds plus 0.5 s, 4.5 s by default.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/GetTiredAction")]
public class GetTiredAction : BossAction {
    public float TimeSeconds = 4.0f;
    GameObject confusedBossEffect;
    Animator animator;
    Coroutine tiredCoroutine;

    public override void Initialize() {
    }

    public override void StartAction(GameObject parent, GameObject target = null) {
    	animator = parent.GetComponent<Animator>();
		// Cached on the action, so later starts skip the bone lookup and the instantiation.
		if(confusedBossEffect == null) {
			var spine4 = parent.transform.FindDeepChild("Spine4");
			confusedBossEffect = Instantiate(Resources.Load("Effects/Particles/ConfusedBossEffect"), spine4) as GameObject;
		}
        tiredCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		animator.SetTrigger("TiredOn");
        confusedBossEffect.SetActive(true);
        // Scale is reset to zero before growing to 0.1, so each appearance animates from nothing.
        confusedBossEffect.transform.localScale = Vector3.zero;
        iTween.ScaleTo(confusedBossEffect.gameObject, iTween.Hash("scale", new Vector3(0.1f,0.1f,0.1f), "time", 0.5f, "islocal", true));
        yield return new WaitForSeconds(TimeSeconds);

        animator.SetTrigger("TiredOff");
        iTween.ScaleTo(confusedBossEffect.gameObject, iTween.Hash("scale", new Vector3(0,0,0), "time", 0.5f, "islocal", true));
        // This wait matches the 0.5 s shrink, so the effect is hidden only after it has reached
        // zero size.
        yield return CoroutineUtils.General.WaitFor500Ms;

        confusedBossEffect.SetActive(false);
        callActionEnded();
    }
	
	public override void AnimationEvent(string param) {
	}

   
    /// <summary>
    /// Halts only the coroutine and leaves the effect's visibility and the animator state as they
    /// are.
    /// </summary>
    public override void StopAction() {
        if (tiredCoroutine != null) {
            LevelController.Instance.StopCoroutine(tiredCoroutine);
        }
    }
}
