// Stand-in for Unity's UnityEngine.UI.ScrollRect: keeps its scroll positions (a list starts at its top), raises onValueChanged, and a drag moves its content.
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

		void Scroll(Vector2 p)
		{
			if (p == position) return;
			position = p;
			onValueChanged.Invoke(p);
		}

		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { if (content != null) content.anchoredPosition += eventData.delta; }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
