/*
 * Base badge for a notification. Awake starts an endless wobble and pulse on the badge image, and
 * Update shows the image only while IsNotificationActive returns true. Subclasses override
 * IsNotificationActive with their own condition; this base version always returns true.
 */
using UnityEngine;

public class NotificationHandler : MonoBehaviour
{
    public GameObject NotificationImage;

    protected virtual void Awake()
    {
        // The ping-pong rotation runs between this -10 degree start and +10 over 0.5 s, while the
        // scale pulses toward 0.8 over 0.75 s.
        NotificationImage.transform.rotation = Quaternion.Euler(0, 0, -10);

        iTween.RotateTo(NotificationImage,
            iTween.Hash("z", 10f,
                        "time", 0.5f,
                        "islocal", true,
                        "looptype", iTween.LoopType.pingPong,
                        "easetype", iTween.EaseType.easeInOutSine));

        iTween.ScaleTo(NotificationImage,
            iTween.Hash("scale", new Vector3(0.8f, 0.8f, 0.8f),
                        "time", 0.75f,
                        "islocal", true,
                        "looptype", iTween.LoopType.pingPong,
                        "easetype", iTween.EaseType.easeInOutSine));
    }

    public virtual bool IsNotificationActive()
    {
        return true;
    }

    protected virtual void Update()
    {
        NotificationImage.SetActive(IsNotificationActive());
    }
}
