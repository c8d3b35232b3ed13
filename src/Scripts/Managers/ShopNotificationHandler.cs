/*
 * Shows a shared notification badge for the shop: each frame it counts how many listed
 * NotificationHandlers are active, and when the count changes it updates the number and shows the
 * badge only if the count is positive.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class ShopNotificationHandler : MonoBehaviour
{
  public Text NotificationsAmountText;
  public GameObject NotificationObject;
  public List<NotificationHandler> NotificationHandlers;

  /// <summary>
  /// Starting at -1 differs from any real count, so the first frame always sets the badge, even for
  /// zero.
  /// </summary>
  private int prevNumberOfNotifications = -1;

  protected virtual void Update()
  {
    int numberOfNotifications = 0;

    for(int i = 0; i < NotificationHandlers.Count; i++)
    {
      if(NotificationHandlers[i].IsNotificationActive())
      {
        numberOfNotifications++;
      }
    }

    if(numberOfNotifications != prevNumberOfNotifications)
    {
      if(numberOfNotifications > 0)
      {
        NotificationsAmountText.text = numberOfNotifications.ToString();
      }
      prevNumberOfNotifications = numberOfNotifications;

      NotificationObject.SetActive(numberOfNotifications > 0);
    }

  }

}
