/*
 * Lays out a row of charge arrows towards a target, staggering their distances and fade start
 * times, and switches them all on or off together. Show fills in each arrow's target, offset,
 * delay and show time before activating it, because the arrow reads those values when it is
 * enabled. IsActive stops repeated Show or Hide calls from redoing the layout.
 */
using UnityEngine;

public class ChargeIndicatorArrows : MonoBehaviour {

    public ChargeIndicatorArrow[] Arrows;
    private bool IsActive = false;

    public GameObject ChargeStunParticlesBoneMountObject;

    public float PositionOffset = 0.85f;
    public float ShowDelay = 0.15f;
    public float ShowTime = 0.7f;
    public float RotateToTargetSpeed = 5.0f;

    public void Show(GameObject target)
    {
        // Check if arrows are already visible
        if (!IsActive)
        {
            Vector3 TargetPosition = target.transform.position + ((target.transform.position - gameObject.transform.position).normalized * 100.0f);

            float TripleBreakOffset = PositionOffset / 2.0f;

            int TripleBreakInterval = 3;
            int NextTripleBreakPosition = 1;

            int CurrentTripleBreak = NextTripleBreakPosition;

            for (int i = 0; i < Arrows.Length; i++)
            {
                if (Arrows[i] != null && target != null)
                {
                    Arrows[i].SetTarget(target);

                    // Every third arrow, starting at index 1, gets an extra half step of spacing.
                    // With PositionOffset 0.85, indices 0 to 4 sit at 0.85, 2.125, 2.55, 3.4 and
                    // 4.675.
                    if (i == CurrentTripleBreak)
                    {
                        CurrentTripleBreak += TripleBreakInterval;
                        Arrows[i].SetPositionOffset(((i+1) * PositionOffset) + TripleBreakOffset);
                    }
                    else
                    {
                        Arrows[i].SetPositionOffset((i+1) * PositionOffset);
                    }
                   
                    // Staggers the fade starts: with ShowDelay 0.15, arrows 0, 1 and 2 start at 0,
                    // 0.15 and 0.3 seconds.
                    Arrows[i].SetDelay(i * ShowDelay);
                    Arrows[i].SetShowTime(ShowTime);
                    Arrows[i].gameObject.SetActive(true);

                    // Set only when at least one arrow was actually shown.
                    IsActive = true;
                }
            }
        }
    }

    public void Hide()
    {
        if (IsActive)
        {
            for (int i = 0; i < Arrows.Length; i++)
            {
                if (Arrows[i] != null)
                {
                    Arrows[i].gameObject.SetActive(false);

                    // Cleared only when at least one non-null arrow was hidden.
                    IsActive = false;
                }
            }
        }
    }
}
