/*
 * Marks a special offer as new. The badge shows when 86400 or more has passed since the offer
 * timestamp, or when that timestamp has not yet been copied to the notification timestamp. The
 * unseen state clears itself once the scroll content has spent 3 seconds in total at a world x
 * above -20; the acknowledgement is then saved.
 */
using UnityEngine;

public class SpecialOfferNotificationHandler : NotificationHandler
{
    public RectTransform Viewport;
    public RectTransform ScrollContent;

    float displayTimeRemaining = 3f;

    public override bool IsNotificationActive()
    {
        long timeSinceShow = Utils.getSystemTimestamp() - GameData.Instance.SpecialOfferTimestamp;
        // Zero or negative once 86400 or more has passed since SpecialOfferTimestamp.
        long timeRemaining = 86400L - timeSinceShow;

        return timeRemaining <= 0 || GameData.Instance.SpecialOfferTimestamp != GameData.Instance.SpecialOfferNotificationTimestamp;
    }

    protected override void Update()
    {
        // The base Update toggles the badge image before the acknowledgement logic runs.
        base.Update();

        if (GameData.Instance.SpecialOfferTimestamp != GameData.Instance.SpecialOfferNotificationTimestamp)
        {
            if (displayTimeRemaining > 0)
            {
                float xTransform = ScrollContent.position.x;

                float offset = -20;
                // Time only counts down on frames where the content's world x exceeds -20; other
                // frames pause the countdown.
                if (xTransform > offset)
                {
                    displayTimeRemaining -= Time.deltaTime;
                }
            }
            else
            {
                // Resets the countdown for the next offer. Copying the timestamp then makes the
                // mismatch check false, and saving keeps that across restarts.
                displayTimeRemaining = 3f;
                GameData.Instance.SpecialOfferNotificationTimestamp = GameData.Instance.SpecialOfferTimestamp;
                GameData.Instance.savePlayerData();
            }
        }
    }
}
