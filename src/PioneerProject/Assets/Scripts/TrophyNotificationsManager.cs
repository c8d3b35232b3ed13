/*
 * Shows trophy notifications as a tile that slides in and out, one at a time, and the object
 * survives scene loads. GameData's notification queue is the shared state. A completing trophy, or
 * the MainMenu scene becoming active, starts playback of the head entry. That entry stays queued
 * while it is shown and is removed afterwards, and then the next entry plays. The coroutine handle
 * keeps two animations from running together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TrophyNotificationsManager : MonoBehaviour 
{
    public Text TrophyDescriptionText;
    public Image TrophyIconBackground;
    public Image TrophyIcon;
    public Image Header;
    public Text HeaderText;
    public RectTransform TileBackground;
    Coroutine noficationsAnimationCoroutine = null;

    /// <summary>
    /// Local y positions of the tile: 510 on screen and 800 hidden.
    /// </summary>
    float targetNotificationPosition = 510;
    float hiddenNotificationPosition = 800;

    protected virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
        TrophiesManager.TrophyCompleted += ((trophy) => { showNotificationsIfNecessary(); });
        SceneManager.activeSceneChanged += ((prevScene, nextScene) => { if(nextScene.name.Equals("MainMenu")) showNotificationsIfNecessary(); });
        // Starts hidden so the first slide-in moves from off-screen.
        TileBackground.localPosition = new Vector3(0, hiddenNotificationPosition, 0);
    }

    void showNotificationsIfNecessary()
    {
        List<string> queue = GameData.Instance.GetTrophiesNotificationsQueue();
        // Does nothing while an animation runs, because the running one chains to the rest of the
        // queue when it ends.
        if (queue.Count > 0 && noficationsAnimationCoroutine == null)
            noficationsAnimationCoroutine = StartCoroutine(showNotificationAnimation(queue[0]));
    }

    protected virtual void Update()
    {
        // The O key plays the ChangePlayerName notification directly, without queueing it.
        if(Input.GetKeyDown(KeyCode.O) && noficationsAnimationCoroutine == null)
        {
            Trophy trophy = GameData.Instance.getTrophies().ChangePlayerName;
            noficationsAnimationCoroutine = StartCoroutine(showNotificationAnimation(trophy.Id));
        }
    }

    IEnumerator showNotificationAnimation(string trophyId)
    {
        Trophy trophy = GameData.Instance.getTrophies().TrophiesDictionary[trophyId];

        // The localized description is a format string whose {0} receives the target value. The
        // trophy must have a tier, since its sprite and colour are read.
        TrophyDescriptionText.text = string.Format(Localizer.text(trophy.DescriptionId), trophy.TargetValueProgress);
        TrophyIconBackground.sprite = trophy.Tier.ClaimedEmblemSprite;
        TrophyIcon.sprite = trophy.Icon;
        Header.color = trophy.Tier.HeaderColor;
        // Daily tasks get a different header and no tier emblem.
        if (!trophy.isDailyTask)
        {
            HeaderText.text = Localizer.text("TROPHY_EARNED");
            TrophyIconBackground.enabled = true;
        }
        else
        {
            HeaderText.text = Localizer.text("TAKS_ENDED");
            TrophyIconBackground.enabled = false;
        }


        AudioManager.Instance.playSound(SoundIds.SOUND_TROPHY_SHOW_NOTIFICATION);

        TileBackground.gameObject.SetActive(true);
        iTween.MoveTo(TileBackground.gameObject, iTween.Hash("easeType", iTween.EaseType.easeOutBack,
                                                          "y", targetNotificationPosition,
                                                          "islocal", true,
                                                          "time", 0.5f));

        // Realtime waits keep the timing independent of Time.timeScale.
        yield return CoroutineUtils.Realtime.WaitFor4000Ms;

        iTween.MoveTo(TileBackground.gameObject, iTween.Hash("easeType", iTween.EaseType.easeInSine,
                                                             "y", hiddenNotificationPosition,
                                                             "islocal", true,
                                                             "time", 0.5f));

        // One second outlasts the 0.5 s slide-out, so the tile is deactivated only after it has
        // left the screen.
        yield return new WaitForSecondsRealtime(1);

        TileBackground.gameObject.SetActive(false);

        // After the animation we need to update the trophies queue to check if there is more 
        // trophies notifications to display. It is important to update the variable here and not 
        // before so we know exactly how many trophies are already on the queue.
        List<string> notificationsQueue = GameData.Instance.GetTrophiesNotificationsQueue();
        // Cleared before the next start so the handle holds the new coroutine, or stays null when
        // the queue is empty.
        noficationsAnimationCoroutine = null;

        if (notificationsQueue.Count > 0)
            notificationsQueue.RemoveAt(0);

        if (notificationsQueue.Count > 0)
            noficationsAnimationCoroutine = StartCoroutine(showNotificationAnimation(notificationsQueue[0]));
    }



}
