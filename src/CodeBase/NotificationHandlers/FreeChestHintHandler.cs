/*
 * On each frame, shows the shared hint object whenever either of the two assigned chest
 * notification handlers reports an active notification; both references must be set.
 */
using UnityEngine;

public class FreeChestHintHandler : MonoBehaviour
{
    public NotificationHandler FreeChestHandler1;
    public NotificationHandler FreeChestHandler2;

    public GameObject NotificationHint;

    protected virtual void Update()
    {
        bool isNotificationActive = FreeChestHandler1.IsNotificationActive() || FreeChestHandler2.IsNotificationActive();
        NotificationHint.SetActive(isNotificationActive);
    }
}
