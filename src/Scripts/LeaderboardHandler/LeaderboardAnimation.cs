/*
 * Plays a leaderboard promotion. The row at startPosition (a 1-based rank) is lifted and slid up
 * to the row at endPosition, while each row it passes shifts down one slot and gains one rank;
 * then it is set down and given its new rank. The scroll view follows so that the target slot ends
 * centered. All motion is iTween on local positions and scales, timed by coroutine waits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LeaderboardAnimation : MonoBehaviour
{

    public ScrollRect ScrollRect;
    public RectTransform ScrollContent;

    public void AnimatePlayerAdvancement(List<RectTransform> players, List<float> positions, int startPosition, int endPosition)
    {
        StartCoroutine(animationCoroutine(players, positions, startPosition, endPosition));
    }

    IEnumerator animationCoroutine(List<RectTransform> players, List<float> positions, int startPosition, int endPosition)
    {
        // Ranks are 1-based and list indices 0-based. The target slot's offset is read before any
        // row moves, so later shifts don't change it.
        int startPositionIndex = startPosition - 1;
        int endPositionIndex = endPosition - 1;

        float targetPositionEnd = getCenterPosition(players[endPositionIndex]);

        yield return new WaitForSeconds(1);

        animatePlayerPickup(players[startPositionIndex], 1f);

        yield return new WaitForSeconds(1);

        // Making it the last sibling draws the lifted row above the rows it passes.
        players[startPositionIndex].SetAsLastSibling();

        // Delays count down toward the mover. Start 5 and end 2 give a delay of 0.833, and the
        // rows at indices 1, 2 and 3 start after 1.667, 0.833 and 0 seconds, so the row next to
        // the mover moves first.
        float delay = 2.5f / (startPositionIndex - endPositionIndex);
        int passedPlayers = startPositionIndex - endPositionIndex;

        for (int i = endPositionIndex; i < startPositionIndex; i++)
        {
            passedPlayers--;
            // Each passed row takes the slot of the row below it, and its rank label goes from i+1
            // to i+2. The loop runs only when startPosition exceeds endPosition.
            animatePlayerMovement(players[i], -getCenterPosition(players[i + 1]), 1f, delay * passedPlayers);
            players[i].GetComponent<LeaderboardPlayerHandler>().ChangeRank(i + 2);

        }

        animatePlayerMovement(players[startPositionIndex], -targetPositionEnd, 3f);

        AnimateScrollToPosition(targetPositionEnd, 3f);

        yield return new WaitForSeconds(3);

        animatePlayerPutDown(players[startPositionIndex], 1f);

        yield return new WaitForSeconds(3);

        players[startPositionIndex].GetComponent<LeaderboardPlayerHandler>().ChangeRankAnim(endPositionIndex + 1);

    }

    void animatePlayerPutDown(RectTransform player, float animTime)
    {
        
        GameObject obj = player.gameObject;

        Hashtable animParam = new Hashtable();
        animParam.Add("scale", new Vector3(1f, 1f, 1f));
        animParam.Add("time", animTime);
        animParam.Add("islocal", true);
        animParam.Add("easetype", iTween.EaseType.easeOutBounce);

        iTween.ScaleTo(obj, animParam);
    }

    void animatePlayerPickup(RectTransform player, float animTime)
    {
        GameObject obj = player.gameObject;

        Hashtable animParam = new Hashtable();
        animParam.Add("scale", new Vector3(1.2f, 1.2f, 1.2f));
        animParam.Add("time", animTime);
        animParam.Add("islocal", true);
        animParam.Add("easetype", iTween.EaseType.easeInBack);

        iTween.ScaleTo(obj, animParam);
    }

    void animatePlayerMovement(RectTransform player, float targetPosition, float animTime, float delay = 0)
    {

        GameObject obj = player.gameObject;

        Hashtable animParam = new Hashtable();
        animParam.Add("position", new Vector3(0, targetPosition, 0));
        animParam.Add("time", animTime);
        animParam.Add("delay", delay);
        animParam.Add("islocal", true);
        animParam.Add("easetype", iTween.EaseType.easeInOutBack);

        iTween.MoveTo(obj, animParam);
    }

    /// <summary>
    /// Negates local Y, so rows laid out downward from the content top give positive offsets;
    /// callers negate it back to get a local Y.
    /// </summary>
    float getCenterPosition(RectTransform targetTransform)
    {
        return -targetTransform.localPosition.y;
    }

    public void AnimateScrollToPosition(float targetPosition, float animTime)
    {
        float lowerBound = 0f;
        float upperBound = ScrollContent.rect.height - ScrollRect.GetComponent<RectTransform>().rect.height;
        // Subtracting half the viewport height centers the target, and clamping keeps the content
        // in scroll range. For example, offset 800, viewport 400 and content 2000 give 600, which
        // lies within 0..1600.
        targetPosition -= (ScrollRect.GetComponent<RectTransform>().rect.height / 2);

        targetPosition = Mathf.Clamp(targetPosition, lowerBound, upperBound);

        Vector3 targetPos = ScrollContent.localPosition;
        targetPos.y = targetPosition;

        GameObject obj = ScrollContent.gameObject;

        Hashtable animParam = new Hashtable();
        animParam.Add("position", targetPos);
        animParam.Add("time", animTime);
        animParam.Add("islocal", true);
        animParam.Add("easetype", iTween.EaseType.easeInOutBack);

        iTween.MoveTo(obj, animParam);
    }
}
