/*
 * Swipe-and-tap carousel that keeps one browsable element active. It slides the content panel so
 * the active element sits where the first element began. SetBrowsableElements fills the list and
 * gives a tap handler to each element that has no Button. OnDrag steps to the nearest browsable
 * neighbour once per gesture. ActivateElement deactivates the other elements, activates the chosen
 * one and reports its index and tag through OnActivateElement. Update eases the panel towards the
 * target each frame and adds a decaying offset from the last drag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Custom made horizontal scroll
/// </summary>
public class HorizontalBrowser : MonoBehaviour, IDragHandler, IEndDragHandler
{
    [Header("References")]
    [Tooltip("Assign here a panel to which are browsable elements parented")]
    public RectTransform ContentPanel;

    private IBrowsableElement ActiveElement;

    private Vector3 targetPosition;

    private Vector3 startPosition;

    /// <summary>
    /// Set by the first OnDrag and cleared by OnEndDrag, so one gesture moves by at most one
    /// element.
    /// </summary>
    private bool suspendDrag = false;

    /// <summary>
    /// Horizontal offset added to the target position, clamped to ±100 and shrunk every frame.
    /// </summary>
    private float drag = 0f;

    /// <summary>
    /// Keeps ActivateElement from being re-entered while it runs, for example from the callback it
    /// invokes.
    /// </summary>
    private bool semaphore;

    public Action<int, string> OnActivateElement;

    private List<IBrowsableElement> BrowsableElements = new List<IBrowsableElement>();

    void Start()
    {
        startPosition = ContentPanel.anchoredPosition;
    }

    public void SetBrowsableElements(IBrowsableElement[] elements)
    {
        BrowsableElements.Clear();
        if (elements.Length > 0)
        {
            BrowsableElements.AddRange(elements);
            ActiveElement = BrowsableElements[0];
            ActivateElement(ActiveElement);
            for (int i = 0; i < BrowsableElements.Count; i++)
            {
                Button button = (BrowsableElements[i] as MonoBehaviour).GetComponent<Button>();
                if (button == null)
                {
                    // Elements that already had a Button keep their own listeners; only Buttons
                    // added here get the tap handler.
                    button = (BrowsableElements[i] as MonoBehaviour).gameObject.AddComponent<Button>();
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => { OnElementTap(button); });
                }

            }
        }
        else
        {
            ActiveElement = null;
        }
    }

    void OnElementTap(Button button)
    {
        IBrowsableElement element = button.GetComponent<IBrowsableElement>();
        if (ActiveElement != element)
        {
            ActivateElement(element);
            if (element.IsBrowsable())
            {
                AudioManager.Instance.playSound(SoundIds.SOUND_BUTTONS);
            }
        }
    }

    void Update()
    {

        var transform = (ActiveElement as MonoBehaviour) == null ||
                   (ActiveElement as MonoBehaviour).gameObject == null
            ? null
            : (ActiveElement as MonoBehaviour).GetComponent<RectTransform>();

        //here we check if the element is null, as it may have been destroyed
        if (transform != null && BrowsableElements.Count > 0)
        {
            // Offset of the active element from the first one; with the active element at x=600,
            // the first at x=0 and a start of x=0, the target is x=-600.
            Vector3 diff = transform.anchoredPosition - (BrowsableElements[0] as MonoBehaviour).GetComponent<RectTransform>().anchoredPosition;
            diff.y = 0;
            targetPosition = startPosition - diff;
        }
        else
        {
            targetPosition = startPosition;
        }
        targetPosition.x += drag;

        // At 60 fps the drag shrinks by a factor of about 0.83 per frame, so it fades within a
        // fraction of a second. Clamping deltaTime to 0.1 caps the lerp factor at 0.5.
        drag *= 1 - Time.deltaTime * 10;
        ContentPanel.anchoredPosition =
            Vector3.Lerp(ContentPanel.anchoredPosition, targetPosition, Mathf.Clamp(Time.deltaTime, 0, 0.1f) * 5);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (suspendDrag)
            return;

        // Set before the index check, so a drag made while no element is active is also ignored
        // until the gesture ends.
        suspendDrag = true;

        int elementIndex = BrowsableElements.IndexOf(ActiveElement);
        int newIndex = elementIndex;
        if (elementIndex < 0)
        {
            return;
        }
        // A negative delta searches forward for the next browsable element and a positive one
        // searches backward; if none is found, the index stays the same.
        if (eventData.delta.x < 0)
        {
            for (int i = elementIndex + 1; i < BrowsableElements.Count; i++)
            {
                if (BrowsableElements[i].IsBrowsable())
                {
                    newIndex = i;
                    break;
                }

            }


        }
        else if (eventData.delta.x > 0)
        {
            if (elementIndex > 0)
            {
                for (int i = elementIndex - 1; i >= 0; i--)
                {
                    if (BrowsableElements[i].IsBrowsable())
                    {
                        newIndex = i;
                        break;
                    }

                }
            }
        }
        if (newIndex < 0)
            newIndex = 0;
        if (newIndex >= BrowsableElements.Count)
            newIndex = BrowsableElements.Count - 1;

        if (elementIndex != newIndex)
        {
            ActivateElement(BrowsableElements[newIndex]);
            drag = 0;
        }

        // This overwrites the zero set above, so every drag frame pushes the panel in the drag
        // direction; for example, a delta.x of -4 gives -40.
        drag = Mathf.Clamp(eventData.delta.x * 10, -100, 100);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        suspendDrag = false;
    }

    /// <summary>
    /// Centers the content panel on the selected item.
    /// </summary>
    /// <param name="element"></param>
    public void ActivateElement(IBrowsableElement element)
    {
        // On an inactive browser nothing is toggled, even though SetBrowsableElements has already
        // recorded its first element as active.
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (element == null)
        {
            return;
        }

        if (!element.IsBrowsable())
        {
            return;
        }

        if (semaphore)
        {
            return;
        }

        semaphore = true;

        BrowsableElements.ForEach(x =>
        {
            if (x != element)
            {
                x.SetActive(false);
            }
        });

        ActiveElement = element;

        if (ActiveElement != null)
        {
            ActiveElement.SetActive(true);
        }

        if ( OnActivateElement != null)
        {
            OnActivateElement( BrowsableElements.IndexOf( element ), element.CustomTag );
        }

        semaphore = false;
    }

    public void Clear()
    {
        BrowsableElements.Clear();
        ActiveElement = null;
    }
}
