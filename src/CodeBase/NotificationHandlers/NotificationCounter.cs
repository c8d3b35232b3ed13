/*
 * Counts active notifications that have scrolled out of view on each side of a horizontal shop
 * list, and shows a badge with the count on that side. Awake measures each notification's x offset
 * inside the scroll content once. Update adds the content's current x to that offset to classify
 * each active notification as left, right or visible, and records which tile to scroll to.
 * Notifications[i] is paired with ShopTiles[i], so CenteringOnNotification uses the recorded index
 * to pick a tile. Call RefreshNotificationOffsets again after the layout moves.
 */
using UnityEngine;

public class NotificationCounter : MonoBehaviour
{
    public RectTransform Viewport;
    public RectTransform ScrollContent;
    public NotificationHandler[] Notifications;
    public RectTransform[] ShopTiles;

    public GameObject LeftCounter;
    public GameObject RightCounter;

    public UnityEngine.UI.Text LeftCounterText;
    public UnityEngine.UI.Text RightCounterText;

    /// <summary>
    /// Filled by RefreshNotificationOffsets, with the same length and order as Notifications.
    /// </summary>
    float[] notificationsOffsets = null;

    /// <summary>
    /// -1 means nothing has been shown yet, so the first Update always runs the counter logic.
    /// </summary>
    int leftPrevCount = -1;
    int rightPrevCount = -1;

    int leftMostNotificationIndex;
    int rightMostNotificationIndex;

    protected virtual void Awake()
    {
        RefreshNotificationOffsets();

        // Badges start at zero scale and only grow when ShowCounter runs.
        LeftCounter.transform.localScale = Vector3.zero;
        RightCounter.transform.localScale = Vector3.zero;
    }

    public void RefreshNotificationOffsets()
    {
        notificationsOffsets = new float[Notifications.Length];

        for (int i = 0; i < Notifications.Length; ++i)
        {
            notificationsOffsets[i] = getNotificationOffset(Notifications[i].transform);
        }
    }

    /// <summary>
    /// Sums localPosition.x up the parent chain until the parent is ScrollContent, which gives the
    /// notification's x in content space while ignoring any parent scale. The walk is capped at 50
    /// levels.
    /// </summary>
    float getNotificationOffset(Transform notification)
    {
        float xOffset = 0;

        Transform notificationT = notification;
        for (int i = 0; i < 50; ++i)
        {
            xOffset += notificationT.localPosition.x;
            notificationT = notificationT.parent;

            if (notificationT == ScrollContent)
                break;
        }

        return xOffset;
    }

    protected virtual void Update()
    {
        float x = ScrollContent.localPosition.x;

        int leftCount = 0;
        int rightCount = 0;

        leftMostNotificationIndex = 0;
        // These defaults apply when no notification is hidden on that side.
        rightMostNotificationIndex = ShopTiles.Length - 1;


        // Margin in content units: a notification must be more than 25 past an edge to count as
        // hidden.
        float offset = 25;

        for (int i = 0; i < Notifications.Length; ++i)
        {
            if (!Notifications[i].IsNotificationActive())
                continue;


            float notificationOffset = notificationsOffsets[i];

            // Example: with a viewport 600 wide and content x of -300, an offset of 200 gives
            // -100, past the left margin. An offset of 1000 gives 1000 - 300 - 600 = 100, past the
            // right margin. An offset of 500 stays visible.
            if (x + notificationOffset < -offset)
            {
                leftCount++;
                // Overwritten on every hit, so it ends as the highest left-hidden index, which is
                // the one nearest the viewport when offsets grow with index.
                leftMostNotificationIndex = i;
            }
            else if (x + notificationOffset - Viewport.rect.width > offset)
            {
                rightCount++;

                // Keeps the lowest right-hidden index, the nearest one on that side.
                if (i < rightMostNotificationIndex)
                {
                    rightMostNotificationIndex = i;
                }
            }
        }

        UpdateNotificationCounter(leftCount, ref leftPrevCount, LeftCounterText, LeftCounter);
        UpdateNotificationCounter(rightCount, ref rightPrevCount, RightCounterText, RightCounter);
    }

    /// <summary>
    /// Acts only when the count has changed. Example: going from -1 to 0 calls Show then Hide, and
    /// Hide's Stop cancels the grow, so the badge stays at zero scale. Going from 0 to 3 writes "3"
    /// and grows the badge. Going from 3 to 5 only updates the text. Going from 5 to 0 shrinks the
    /// badge while its text still reads 5.
    /// </summary>
    private void UpdateNotificationCounter(int currNotificationCount, ref int prevCount, UnityEngine.UI.Text counterText, GameObject counter)
    {
        if (prevCount != currNotificationCount)
        {
            if (currNotificationCount != 0)
            {
                counterText.text = currNotificationCount.ToString();
            }

            if (prevCount <= 0)
            {
                ShowCounter(counter);
            }

            if (currNotificationCount == 0)
            {
                HideCounter(counter);
            }

            prevCount = currNotificationCount;
        }
    }

    private void ShowCounter(GameObject counter)
    {
        // Stopping all tweens on the badge first keeps a pending hide from undoing this.
        iTween.Stop(counter);
        iTween.ScaleTo(counter,
            iTween.Hash("scale", new Vector3(1f, 1f, 1f),
                        "time", 0.4f,
                        "islocal", true,
                        "easetype", iTween.EaseType.easeOutBack,
                        "delay", 0.02f));
    }

    private void HideCounter(GameObject counter)
    {
        iTween.Stop(counter);
        iTween.ScaleTo(counter,
            iTween.Hash("scale", new Vector3(0f, 0f, 0f),
                        "time", 0.4f,
                        "islocal", true,
                        "delay", 0.02f));
    }

    /// <summary>
    /// Scrolls to the tile paired with the recorded nearest hidden notification on the chosen side.
    /// This needs a scene object named ShopScrollView that carries a ScrollToObjectHandler.
    /// </summary>
    public void CenteringOnNotification(bool isDirectionLeft)
    {
        RectTransform centeringTarget;

        int notificationIndex = 0;
        if (isDirectionLeft)
        {
            notificationIndex = leftMostNotificationIndex;
        }
        else
        {
            notificationIndex = rightMostNotificationIndex;
        }

        if (notificationIndex >= 0 && notificationIndex < ShopTiles.Length)
        {
            centeringTarget = ShopTiles[notificationIndex];
            GameObject.Find("ShopScrollView").GetComponent<ScrollToObjectHandler>().ScrollHorizontally(centeringTarget);
        }
    }
}
