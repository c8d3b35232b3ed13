using System.Collections;
using UnityEngine;

// Carries gained XP into the top bar: the bar fills from the old XP to the new over the duration, levelling up on the way.
[RequireComponent(typeof(TopBarHandler))]
public class XpToTopbarTransportHandler : MonoBehaviour
{
    public float Duration = 1.0f;

    public void AnimateXp(int xpGain, int startLevel, int startXp)
    {
        StopAllCoroutines();
        StartCoroutine(animateXp(xpGain, startLevel, startXp));
    }

    private IEnumerator animateXp(int xpGain, int startLevel, int startXp)
    {
        TopBarHandler topBar = GetComponent<TopBarHandler>();
        float time = 0.0f;
        while (time < Duration)
        {
            time += Time.unscaledDeltaTime;
            int xp = (int)(xpGain * Mathf.Clamp01(time / Duration));
            topBar.ShowXp(GameData.Instance.getPlayerLevelAfterAdd(xp, startLevel, startXp),
                GameData.Instance.getPlayerLevelProgressAfterAdd(xp, startLevel, startXp));
            yield return null;
        }
        topBar.RevertToPreviousAfterUpgradeClose();
    }
}
