/*
 * Tweens a horizontal ScrollRect until a given child RectTransform sits centred in the viewport,
 * then invokes onCompleteScrolling. GetHorizontalNormalizedPosition turns the child's x into a 0–1
 * scroll value and caches the viewport and content widths. ScrollHorizontally then reads that
 * cached width to decide whether scrolling is possible at all.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ScrollToObjectHandler : MonoBehaviour {
    public Vector2 Offset;
    public Action onCompleteScrolling;
    public float time = 0.5f;
    private float contentWidth;

    private ScrollRect scrollRect;

    private float scrollWidth;

    protected virtual void Awake() {
        scrollRect = GetComponent<ScrollRect>();
    }

    public void ScrollHorizontally(RectTransform rectTransform) {
        var value = GetHorizontalNormalizedPosition(rectTransform);
        // contentWidth has already been reduced by the viewport width, so a value of 0 or less
        // means the content fits and no tween starts.
        if (contentWidth <= 0) return;
        iTween.Stop(gameObject);
        // iTween calls the methods named by onupdate and oncomplete by name, so renaming
        // updateAnim or onComplete would silently stop the scroll and the callback.
        iTween.ValueTo(gameObject, iTween.Hash("from", scrollRect.horizontalNormalizedPosition, "to", value,
            "time", time,
            "easeType", iTween.EaseType.easeOutCubic,
            "onupdate", "updateAnim",
            "oncomplete", "onComplete"));
    }

    public float GetHorizontalNormalizedPosition(RectTransform rectTransform) {
        var horizontalNormalizedPosition = rectTransform.anchoredPosition.x + Offset.x * 0.5f;
        scrollWidth = scrollRect.GetComponent<RectTransform>().rect.width;
        contentWidth = scrollRect.content.GetComponent<RectTransform>().sizeDelta.x;

        // Subtracting half the viewport centres the child. For example, with a viewport of 400,
        // content of 1200, child x of 700 and Offset.x of 0, the result is (700-200)/(1200-400) =
        // 0.625.
        horizontalNormalizedPosition -= scrollWidth * 0.5f;
        contentWidth -= scrollWidth;
        var value = horizontalNormalizedPosition / contentWidth;
        value = Mathf.Clamp(value, 0, 1);
        return value;
    }

    protected void updateAnim(float value) {
        scrollRect.horizontalNormalizedPosition = value;
    }

    private void onComplete() {
        if (onCompleteScrolling != null) onCompleteScrolling();
    }
}
