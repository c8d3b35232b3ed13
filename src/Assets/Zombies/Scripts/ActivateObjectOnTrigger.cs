using UnityEngine;

/// <summary>
/// Activates TargetObject when the level's player enters this trigger and deactivates it when the
/// player leaves. Other colliders are ignored.
/// </summary>
public class ActivateObjectOnTrigger : MonoBehaviour
{
    public GameObject TargetObject;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == LevelController.Instance.player)
        {
            TargetObject.SetActive(true);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject == LevelController.Instance.player)
        {
            TargetObject.SetActive(false);
        }
    }
}
