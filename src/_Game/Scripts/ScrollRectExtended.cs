/*
 * A ScrollRect that hands a whole drag to another ScrollRect when the drag starts mostly along an
 * axis set to be passed on. OnBeginDrag picks the receiver from the first movement. The flags it
 * sets route OnDrag and OnEndDrag, and OnEndDrag clears them for the next drag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollRectExtended : ScrollRect
{
	[Header("Extended Version Properties")]
	public bool PreventHorizontalScrolling;
	[Tooltip("Scroll Rect to pass horizontal scrolling events to")]
	public ScrollRect HorizontalScrollingSrollRectReference;
	public bool PreventVerticalScrolling;
	[Tooltip("Scroll Rect to pass vertical scrolling events to")]
	public ScrollRect VerticalScrollingSrollRectReference;

	/// <summary>
	/// Set once a start movement above 5 units has been seen; later begin events skip the check
	/// until OnEndDrag.
	/// </summary>
	private bool DragDetected;
	private bool DragHorizontal;
	private bool DragVertical;

	public override void OnBeginDrag(PointerEventData eventData)
	{
		if (DragDetected)
		{
			base.OnBeginDrag(eventData);
			return;
		}

		// Check if dragging is restricted
		if (PreventHorizontalScrolling || PreventVerticalScrolling)
		{
			// Movements of 5 units or less on both axes are handled by this rect and leave the
			// flags unset.
			if (Mathf.Abs(eventData.delta.x) > 5 || Mathf.Abs(eventData.delta.y) > 5)
			{
				DragDetected = true;

				if (PreventHorizontalScrolling && HorizontalScrollingSrollRectReference != null)
				{
					// The larger axis decides; an exact tie matches neither reference, so this
					// rect scrolls itself.
					if (Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y))
					{
						DragHorizontal = true;
						HorizontalScrollingSrollRectReference.OnBeginDrag(eventData);
						return;
					}
				}
				if (PreventVerticalScrolling && VerticalScrollingSrollRectReference != null)
				{
					if (Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y))
					{
						DragVertical = true;
						VerticalScrollingSrollRectReference.OnBeginDrag(eventData);
						return;
					}
				}

				// With no matching reference or direction, this rect takes the drag.
				DragHorizontal = false;
				DragVertical = false;
				base.OnBeginDrag(eventData);
				return;
			}
		}

		base.OnBeginDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		// The end goes to the same rect that received the drag, and then all flags reset.
		if (DragHorizontal == false && DragVertical == false)
		{
			base.OnEndDrag(eventData);
		}
		else if (DragHorizontal && HorizontalScrollingSrollRectReference != null)
		{
			HorizontalScrollingSrollRectReference.OnEndDrag(eventData);
		}
		else if (DragVertical && VerticalScrollingSrollRectReference != null)
		{
			VerticalScrollingSrollRectReference.OnEndDrag(eventData);
		}
		DragDetected = false;
		DragHorizontal = false;
		DragVertical = false;
	}

	public override void OnDrag(PointerEventData eventData)
	{
		if (DragHorizontal == false && DragVertical == false)
		{
			base.OnDrag(eventData);
			return;
		}

		if (DragHorizontal && HorizontalScrollingSrollRectReference != null)
		{
			HorizontalScrollingSrollRectReference.OnDrag(eventData);
		}
		else if (DragVertical && VerticalScrollingSrollRectReference != null)
		{
			VerticalScrollingSrollRectReference.OnDrag(eventData);
		}
	}

	public void SetHorizontalScrollingSrollRectReference(ScrollRect PassedScrollRect)
	{
		HorizontalScrollingSrollRectReference = PassedScrollRect;
	}
	public void SetVerticalScrollingSrollRectReference(ScrollRect PassedScrollRect)
	{
		VerticalScrollingSrollRectReference = PassedScrollRect;
	}

}
