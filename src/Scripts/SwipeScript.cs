/*
 * Classifies touches as swipes by timing and distance. A Began phase records the start time and
 * position. An Ended phase counts as a swipe only if it was not cancelled, lasted under 0.25
 * seconds and moved more than 50 pixels. The dominant axis then sets the direction as a unit
 * vector.
 */
using UnityEngine;

public class SwipeScript : MonoBehaviour {

    private Vector2 fingerStartPos = Vector2.zero;
    /// <summary>
    /// Single start time and start position shared by all touches, so each Began overwrites them.
    /// </summary>
    private float fingerStartTime;
    private float minSwipeDist = 50.0f;
    private float maxSwipeTime = 0.25f;
    private bool isSwipe;

    private void Start()
    {
    }

    void Update()
    {
        if (Input.touchCount > 0)
        {
            foreach (Touch touch in Input.touches)
            {
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        isSwipe = true;
                        fingerStartTime = Time.time;
                        fingerStartPos = touch.position;
                        break;

                    case TouchPhase.Canceled:
                        isSwipe = false;
                        break;

                    case TouchPhase.Ended:
                        float gestureTime = Time.time - fingerStartTime;
                        // Straight-line distance from the start point to the end point, in screen
                        // pixels.
                        float gestureDist = (touch.position - fingerStartPos).magnitude;

                        if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist)
                        {
                            Vector2 direction = touch.position - fingerStartPos;
                            Vector2 swipeType = Vector2.zero;

                            // The larger component wins: a movement of (120, -40) gives
                            // Vector2.right, and (30, -90) gives Vector2.down through the sign of
                            // y.
                            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                            {
                                swipeType = Vector2.right * Mathf.Sign(direction.x);
                            }
                            else
                            {
                                swipeType = Vector2.up * Mathf.Sign(direction.y);
                            }
                        }
                        break;
                }
            }
        }
    }
}
