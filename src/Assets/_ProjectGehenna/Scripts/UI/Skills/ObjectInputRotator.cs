using UnityEngine;
using UnityEngine.EventSystems;

// Turns the previewed 3D object around its vertical axis as the player drags over this UI element.
public class ObjectInputRotator : MonoBehaviour, IDragHandler
{
    public float rotationSpeed = 0.5f;

    private GameObject target;

    public void setTarget(GameObject newTarget) {
        target = newTarget;
    }

    public void OnDrag(PointerEventData eventData) {
        if (target) target.transform.Rotate(0.0f, -eventData.delta.x * rotationSpeed, 0.0f);
    }
}
