/*
 * Forwards drag events to targetGameObject through SendMessage, but only once the tutorial is
 * completed and only while the target is active. suspendDrag lets just the first OnDrag of a
 * gesture through until OnEndDrag clears it. End-drag is forwarded regardless of tutorial state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragSender : MonoBehaviour, IDragHandler, IEndDragHandler
{

    [Tooltip("GameObject that you want to send drag info to")]
    public GameObject targetGameObject;

    private bool suspendDrag;

    private void Start()
    {

    }

    void OnEnable()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnDrag(PointerEventData eventData)
    {
        if (this.suspendDrag || !GameData.Instance.isTutorialCompleted())
        {
            return;
        }

        this.suspendDrag = true;
        if (this.targetGameObject.activeSelf)
        {
            this.targetGameObject.SendMessage("OnDrag", eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (this.targetGameObject.activeSelf)
        {
            this.targetGameObject.SendMessage("OnEndDrag", eventData);
        }
        this.suspendDrag = false;
    }
}
