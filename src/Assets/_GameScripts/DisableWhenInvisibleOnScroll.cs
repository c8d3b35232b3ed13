/*
 * Turns horizontal scroll items on and off by their x position relative to the viewport, with a
 * margin on both sides. Init caches each element's padding and the viewport width once. LateUpdate
 * then checks every element each frame. Elements moved out of ElementsParent are always kept off,
 * and shop offers flagged as permanently disabled stay off even when in view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DisableWhenInvisibleOnScroll : MonoBehaviour
{
    private struct CachedElement
    {
        public float Padding;
        public RectTransform RectTransform;
    }

    public RectTransform Viewport;
    public RectTransform ScrollContent;
    public List<RectTransform> ElementsToDisable;
    public Transform ElementsParent;

    private Dictionary<RectTransform, CachedElement> elements;
    private float viewportWidth;

    protected virtual void Start()
    {
        Init();
    }

    public virtual void Init()
    {
        // The padding is 50 plus half the element width: a 200-wide element gets 150 and stays
        // active while content offset plus x lies between -150 and viewportWidth + 150.
        float pugoPadding = 50;
        elements = new Dictionary<RectTransform, CachedElement>();

        for (int j = 0; j < ElementsToDisable.Count; j++)
        {
            CachedElement ce = new CachedElement();
            ce.RectTransform = ElementsToDisable[j].GetComponent<RectTransform>();
            float elementWidth = ce.RectTransform.rect.width;

            ce.Padding = pugoPadding + (elementWidth / 2.0f);

            // Dictionary.Add throws if the same element is listed twice.
            elements.Add(ElementsToDisable[j], ce);
        }

        // The width is cached here, so a viewport resized later is only picked up if Init runs
        // again.
        viewportWidth = Viewport.rect.width;
    }

    protected virtual void LateUpdate()
    {
        float xContentOffset = ScrollContent.localPosition.x;

        foreach (KeyValuePair<RectTransform, CachedElement> refPair in elements)
        {
            float elementXPos = refPair.Value.RectTransform.anchoredPosition.x;
            bool wantedState = true;

            if (xContentOffset + elementXPos < -refPair.Value.Padding)
            {
                wantedState = false;
            }
            else if (xContentOffset + elementXPos > viewportWidth + refPair.Value.Padding)
            {
                wantedState = false;
            }

            //Extremely special case!
            if (refPair.Key.transform.parent != ElementsParent)
            {
                refPair.Key.gameObject.SetActive(false);
            }
            else
            {
                // Skipping elements already in the wanted state avoids SetActive calls and
                // GetComponent lookups on every frame.
                if (refPair.Key.gameObject.activeSelf == wantedState)
                {
                    continue;
                }

                Shop3DOfferUIHandler offerUIHandler = refPair.Key.gameObject.GetComponent<Shop3DOfferUIHandler>();
                if (offerUIHandler == null)
                {
                    refPair.Key.gameObject.SetActive(wantedState);
                }
                else
                {
                    // A permanently disabled offer stays inactive even when it scrolls into view.
                    if (wantedState && offerUIHandler.GetOfferPermDisableStatus())
                    {
                        wantedState = false;
                    }

                    refPair.Key.gameObject.SetActive(wantedState);
                }
            }
        }
    }
}
