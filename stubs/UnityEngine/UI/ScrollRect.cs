// Stand-in for Unity's UnityEngine.UI.ScrollRect: its scroll positions (a list starts at its top) place its content as Unity's does
// where the content is larger than the view (the view is the ScrollRect's own rect), a drag moves the content and scrolls; onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
		public RectTransform content;
		Vector2 position = new Vector2(0f, 1f);

		public float horizontalNormalizedPosition { get { return position.x; } set { Scroll(new Vector2(value, position.y)); } }
		public float verticalNormalizedPosition { get { return position.y; } set { Scroll(new Vector2(position.x, value)); } }

		// How far the content reaches beyond the view on each axis.
		Vector2 Room { get { return content.sizeDelta - GetComponent<RectTransform>().sizeDelta; } }

		void Scroll(Vector2 p)
		{
			if (p == position) return;
			position = p;
			if (content != null)
			{
				Vector2 room = Room, at = content.anchoredPosition;
				content.anchoredPosition = new Vector2(room.x > 0 ? -p.x * room.x : at.x, room.y > 0 ? (1f - p.y) * room.y : at.y);
			}
			// Raised at once here; Unity raises onValueChanged from LateUpdate after the change.
			onValueChanged.Invoke(p);
		}

		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (content == null) return;
			Vector2 room = Room, at = content.anchoredPosition + eventData.delta;
			// kept within the ends where the content reaches beyond the view, as Unity's comes back to them
			at = new Vector2(room.x > 0 ? Mathf.Clamp(at.x, -room.x, 0) : at.x, room.y > 0 ? Mathf.Clamp(at.y, 0, room.y) : at.y);
			content.anchoredPosition = at;
			Scroll(new Vector2(room.x > 0 ? -at.x / room.x : position.x, room.y > 0 ? 1f - at.y / room.y : position.y));
		}
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
