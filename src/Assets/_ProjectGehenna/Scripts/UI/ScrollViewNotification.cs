/*
 * Keeps a marker that lives inside scroll content pinned near the visible edge whenever its home
 * position scrolls out of view, and shows a left or right arrow toward it. Awake moves the marker
 * into the content and records its home local position. Each LateUpdate then adds the content
 * offset to that home x, compares the sum with the visible width, and either pins the marker near
 * an edge or returns it home. Arrow tweens start only when the resulting direction changes.
 */
using UnityEngine;

public class ScrollViewNotification : MonoBehaviour {
    public RectTransform ScrollViewContent;
    public GameObject LeftArrow;
    public GameObject RightArrow;
    private int currentDirection;
    private readonly float offset = 70;
    private Vector3 initialPosition;
    private int previousDirection;
    private RectTransform rectTransform;
    private float scrollVisibleAreaWidth;
    private readonly float verticalPosition = -55;

    protected virtual void Awake() {
        rectTransform = GetComponent<RectTransform>();
        rectTransform.SetParent(ScrollViewContent);
        initialPosition = rectTransform.localPosition;
        // Arrows start with a y scale of 0, which keeps them invisible until a direction appears.
        LeftArrow.transform.localScale = new Vector3(1, 0, 1);
        RightArrow.transform.localScale = new Vector3(1, 0, 1);


        // The visible width is read once here, so later resizes of the viewport are not picked up.
        scrollVisibleAreaWidth = ScrollViewContent.parent.GetComponent<RectTransform>().rect.width;
    }

    protected virtual void LateUpdate() {
        var targetPosition = Vector3.zero + initialPosition;
        var posX = ScrollViewContent.localPosition.x + initialPosition.x;
        // For example, with a visible width of 600, a home x past 670 pins the marker at 530 from
        // the left, and a home x below -70 pins it at 70.
        if (posX > scrollVisibleAreaWidth + offset) {
            targetPosition = new Vector3(scrollVisibleAreaWidth - offset, verticalPosition, initialPosition.z);
            // The marker is a child of the content, so the content's own position is subtracted to
            // turn the viewport-side target into content-local coordinates.
            targetPosition -= ScrollViewContent.localPosition;
            currentDirection = 1;
        }
        else if (posX < 0 - offset) {
            targetPosition = new Vector3(offset, verticalPosition, initialPosition.z);
            targetPosition -= ScrollViewContent.localPosition;
            currentDirection = -1;
        }
        else {
            targetPosition = initialPosition;
            currentDirection = 0;
        }

        rectTransform.localPosition = targetPosition;
        // Comparing against previousDirection, which starts at 0, keeps arrow tweens from
        // restarting every frame and skips the first frame when nothing is off-screen.
        if (previousDirection != currentDirection) {
            if (currentDirection == -1) {
                animateArrow(0, RightArrow);
                animateArrow(1, LeftArrow);
            }
            else if (currentDirection == 1) {
                animateArrow(1, RightArrow);
                animateArrow(0, LeftArrow);
            }
            else {
                animateArrow(0, RightArrow);
                animateArrow(0, LeftArrow);
            }

            previousDirection = currentDirection;
        }
    }

    private void animateArrow(float scale, GameObject target) {
        iTween.Stop(target);
        // The same number serves as both the target y scale and the tween time, so showing an
        // arrow takes one second while hiding is given zero time.
        iTween.ScaleTo(target, new Vector3(1, scale, 1), scale);
    }

    private void animateNotification() {
        iTween.Stop(gameObject);
        rectTransform.localScale = new Vector3(1, 1, 1);
        iTween.PunchScale(gameObject, new Vector3(1, 1, 0), 1);
    }
}
