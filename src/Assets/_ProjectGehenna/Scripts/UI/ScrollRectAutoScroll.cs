/*
 * Scrolls a ScrollRect's content steadily downward each frame and jumps it back to the top
 * whenever the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectAutoScroll : MonoBehaviour
{
    [Tooltip("Fraction of whole rect per second")]
    public float scrollSpeed;

    private ScrollRect _scrollRect;

    // Start is called before the first frame update

    private void Start() {
        _scrollRect = GetComponent<ScrollRect>();
    }

    // Update is called once per frame
    private void Update() {
        // The step is taken only if the result stays above 0, so scrolling halts just short of the
        // bottom. For example, a speed of 0.1 at 60 fps lowers the position by about 0.0017 per
        // frame.
        if (_scrollRect.verticalNormalizedPosition - scrollSpeed * Time.deltaTime > 0)
            _scrollRect.verticalNormalizedPosition = _scrollRect.verticalNormalizedPosition -
                                                     scrollSpeed * Time.deltaTime;
    }

    private void OnEnable() {
        // OnEnable first runs before Start has cached the ScrollRect, so that first call skips the
        // reset.
        if (_scrollRect)
            _scrollRect.verticalNormalizedPosition = 1;
    }
}
