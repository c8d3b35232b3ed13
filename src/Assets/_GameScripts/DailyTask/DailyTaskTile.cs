/*
 * Renders one task slot as a tile. Refresh reads the slot's task from GameData and draws a
 * replacement when the stored task has no trophy or is neither active nor claimable. It then puts
 * the tile into a collect, finished or in-progress look. OnEnable subscribes to the GameData
 * change event that matches isCalendar, so every change re-runs Refresh. The single button either
 * collects the reward, after which GameData records the claim and the tile refreshes, or rerolls
 * the task for a rewarded video or gems. The countdown coroutines read endTime, which Refresh sets
 * to the task's start time plus its duration.
 */
using System;
using System.Collections;
using System.Text;
using static SWRVE;
using UnityEngine;
using UnityEngine.UI;

public class DailyTaskTile : MonoBehaviour
{

    /// <summary>
    /// Chooses between calendar and regular task lookups, reroll costs, video permission and which
    /// GameData event is followed. Change it through SetIsCalendar so the event subscription moves
    /// with it.
    /// </summary>
    public bool isCalendar;
    public bool isBigTask;
    /// <summary>
    /// Slot index passed to every GameData and database lookup, draw and claim. Refresh also names
    /// the button from it, so slot 2 gives DailyTaskClaim_2.
    /// </summary>
    public int slot;

    public Material shinyMaterial;
    public Image[] shinyImages;
    /// <summary>
    /// Index 0 is the in-progress background and index 1 is the collect and finished background, so
    /// at least two colors are needed.
    /// </summary>
    public Color[] bgStatColors;
    /// <summary>
    /// Index 0 colors the daily ribbon and index 1 the weekly one.
    /// </summary>
    public Color[] ribbonColors;

    public Image bgImage;

    public GameObject taskProgressPanel;
    public GameObject taskRewardPanel;
    public GameObject taskFinishPanel;

    public Image ribbonImage;
    public Text ribbonText;

    public Image rewardImage;
    public Text rewardAmount;

    public GameObject timeGo;
    public Text time;

    public Text desc;
    public Text progressText;
    public Image progress;
    public GameObject goProgress;
    public Text progressButtonText;
    public GameObject goPrice;
    public GameObject goVideo;
    public GameObject goGems;
    public Text GemsText;

    public GameObject higlight;

    public DailyRewardContent rewardPanel;

    public GameObject greenButton;
    public GameObject blueButton;

    public GameObject goButton;

    // Time UI elements
    public Text endTimeTimeText;
    private float timeToEnd;

    // Logic
    private DailyTask dailyTask;
    private Trophy trophy;
    /// <summary>
    /// Gem price of a reroll. Refresh sets it from the database cost for calendar or regular and
    /// big or small tasks, and Reset checks it against the player's gems.
    /// </summary>
    private int rerollCost;
    /// <summary>
    /// Timestamp at which the countdowns end. The coroutines subtract Utils.getPlayerTimestamp from
    /// it and read the difference as seconds.
    /// </summary>
    private long endTime;
    /// <summary>
    /// Handle to the running countdown, so Refresh and SetFinishedState can stop it before another
    /// starts or when the timer is hidden.
    /// </summary>
    private Coroutine timeCoroutine;

    /// <summary>
    /// Refresh calls this with the task's own bIsBig, so isBigTask follows the shown task and then
    /// selects the reroll cost and the draw size.
    /// </summary>
    public void SetTaskSize(bool inIsBigTask)
    {
        this.isBigTask = inIsBigTask;
        this.ribbonText.text = Localizer.text(this.isBigTask ? "WEEKLY_TASK" : "DAILY_TASK");
        this.ribbonImage.color = this.ribbonColors[this.isBigTask ? 1 : 0];
    }

    public void SetIsCalendar(bool inIsCalendar)
    {
        if (GameData.Instance)
        {
            // Unsubscribes from the event that matches the old flag before changing it. Removing
            // after the change would target the other event and leave this handler attached to the
            // old one.
            if (this.isCalendar)
            {
                GameData.Instance.CalendarDailyTaskChanged -= DailyTaskChanged;
            }
            else
            {
                GameData.Instance.DailyTaskChanged -= DailyTaskChanged;
            }
            this.isCalendar = inIsCalendar;

            if (this.isCalendar)
            {
                GameData.Instance.CalendarDailyTaskChanged += DailyTaskChanged;
            }
            else
            {
                GameData.Instance.DailyTaskChanged += DailyTaskChanged;
            }
        }
        Refresh();
    }

    /// <summary>
    /// Each enable adds one subscription, which OnDisable removes. Refresh then shows the current
    /// state at once.
    /// </summary>
    void OnEnable()
    {
        if (this.isCalendar)
        {
            GameData.Instance.CalendarDailyTaskChanged += DailyTaskChanged;
        }
        else
        {
            GameData.Instance.DailyTaskChanged += DailyTaskChanged;
        }
        Refresh();
    }

    void OnDisable()
    {
        if (GameData.Instance)
        {
            if (this.isCalendar)
            {
                GameData.Instance.CalendarDailyTaskChanged -= DailyTaskChanged;
            }
            else
            {
                GameData.Instance.DailyTaskChanged -= DailyTaskChanged;
            }
        }
    }

    private void DailyTaskChanged()
    {
        Refresh();
    }

    public void Refresh()
    {
        // The button and highlight are reset first. SetCollectState turns the highlight back on,
        // and the calendar branches may hide the button again.
        goButton.SetActive(true);

        goButton.name = "DailyTaskClaim_" + slot;
        higlight.SetActive(false);

        if (this.isCalendar)
        {
            this.dailyTask = GameData.Instance.GetCalendarTask(this.slot);
        }
        else
        {
            this.dailyTask = GameData.Instance.GetDailyTask(this.slot, isBigTask);
        }

        bool isActive = GameData.Instance.DailyTaskIsActive(dailyTask.id, this.isCalendar);
        trophy = this.dailyTask.GetTrophy();

        // A missing trophy, or a task that is neither active nor waiting to be claimed, is
        // replaced by a freshly drawn task for the same slot. A claimable task is kept even when
        // inactive, so its reward can still be collected.
        if (trophy == null || (false == isActive && false == trophy.IsReadyToClaim()))
        {
            if (this.isCalendar)
            {
                this.dailyTask = GameData.Instance.dailyTasksDatabase.DrawCalendarTask(this.slot);
            }
            else
            {
                this.dailyTask = GameData.Instance.dailyTasksDatabase.DrawTask(this.slot, isBigTask);
            }

            // If drawing yields no task, the tile shows the finished panel and skips everything
            // below.
            if (this.dailyTask == null)
            {
                SetFinishedState();
                return;
            }

            this.trophy = this.dailyTask.GetTrophy();
        }

        // Must run before the reroll cost is chosen, since it updates isBigTask.
        SetTaskSize(dailyTask.bIsBig);

        if (this.trophy == null || this.dailyTask.rewardType == null)
        {
            // Deactivating the object also runs OnDisable, so the tile stops following GameData
            // changes until it is enabled again.
            gameObject.SetActive(false);
            return;
        }

        // The shiny material is cleared here and applied again only by SetCollectState.
        for (int i = 0; i < this.shinyImages.Length; i++)
        {
            this.shinyImages[i].material = null;
        }

        if (this.isCalendar)
        {
            rerollCost = isBigTask ? GameData.Instance.dailyTasksDatabase.calendarRerollBigCost : GameData.Instance.dailyTasksDatabase.calendarRerollSmallCost;
        }
        else
        {
            rerollCost = isBigTask ? GameData.Instance.dailyTasksDatabase.rerollBigCost : GameData.Instance.dailyTasksDatabase.rerollSmallCost;
        }
        GemsText.text = rerollCost.ToString();

        // The localized description receives the target value as its first format argument.
        desc.text = string.Format(Localizer.text(trophy.DescriptionId), trophy.TargetValueProgress);

        int trophyProgress = GameData.Instance.GetTrophyProgress(trophy);
        // The float cast keeps the ratio fractional: 3 of 10 fills 0.3 of the bar and shows 3/10.
        progress.fillAmount = (float)trophyProgress / trophy.TargetValueProgress;
        progressText.text = trophyProgress + "/" + trophy.TargetValueProgress;
        // Targets below 2 hide the progress bar, since a one-step task would only show 0/1 or 1/1.
        if (trophy.TargetValueProgress < 2)
        {
            goProgress.SetActive(false);
        }
        else
        {
            goProgress.SetActive(true);
        }

        rewardImage.sprite = dailyTask.rewardType.GetIcon(dailyTask.reward);

        // An amount of 0 shows the unlock label instead of x0, while an amount of 5 shows x5.
        if (dailyTask.amount == 0)
        {
            rewardAmount.text = Localizer.text("BUTTON_UNLOCK");
        }
        else
        {
            rewardAmount.text = "x" + dailyTask.amount;
        }

        Color tintColor = dailyTask.rewardType.GetColor();
        // A fully transparent color from the reward type means no tint, so the icon falls back to
        // white.
        if (tintColor.a != 0)
        {
            rewardImage.color = tintColor;
        }
        else
        {
            rewardImage.color = Color.white;
        }

        bgImage.color = this.bgStatColors[0];
        goPrice.SetActive(true);

        this.taskProgressPanel.SetActive(true);
        this.taskRewardPanel.SetActive(true);
        this.taskFinishPanel.SetActive(false);
        this.progressButtonText.text = Localizer.text("REROLL_TASK");

        // Example: a task started at 1000 with time 86400 ends at 87400.
        this.endTime = GameData.Instance.GetTaskStartTime(dailyTask.id, isCalendar) + dailyTask.time;
        this.greenButton.SetActive(false);
        this.blueButton.SetActive(true);

        // Stops the previous countdown so repeated refreshes don't run two coroutines on the same
        // labels.
        if (timeCoroutine != null)
        {
            StopCoroutine(timeCoroutine);
        }

        timeGo.SetActive(true);
        SetButtonCost();

        // The claimable check comes before the finished check, so a finished task with an
        // unclaimed reward shows the collect state. A finished task runs the end-time countdown,
        // and an in-progress task runs the task timer.
        if (trophy.IsReadyToClaim())
        {
            SetCollectState();
        }
        else if (trophy.IsFinished())
        {
            SetFinishedState();
            this.timeCoroutine = StartCoroutine(this.UpdateEndTime());
        }
        else
        {
            // A calendar slot that can't draw another task hides its reroll button and timer
            // instead of starting a countdown.
            if (this.isCalendar && !GameData.Instance.dailyTasksDatabase.CanDrawCalendarTask(slot))
            {
                this.goButton.gameObject.SetActive(false);
                this.timeGo.SetActive(false);
            }
            else
            {
                this.timeCoroutine = StartCoroutine(UpdateTimer());
            }
        }
    }

    /// <summary>
    /// Collect look: shiny images, highlight and the green claim button, with the price and timer
    /// hidden.
    /// </summary>
    private void SetCollectState()
    {
        for (int i = 0; i < this.shinyImages.Length; i++)
        {
            shinyImages[i].material = shinyMaterial;
        }
        bgImage.color = this.bgStatColors[1];
        timeGo.SetActive(false);
        this.progressButtonText.text = Localizer.text("CLAIM_REWARD");
        this.goPrice.SetActive(false);
        this.greenButton.SetActive(true);
        this.blueButton.SetActive(false);
        this.higlight.SetActive(true);
    }

    private void SetFinishedState()
    {
        this.taskProgressPanel.SetActive(false);
        this.taskRewardPanel.SetActive(false);
        this.taskFinishPanel.SetActive(true);
        this.progressButtonText.text = Localizer.text("REROLL_TASK");
        bgImage.color = this.bgStatColors[1];

        // When the calendar slot can't draw a new task, the countdown, its label and the button
        // are all removed, leaving nothing to press or wait for.
        if (this.isCalendar && !GameData.Instance.dailyTasksDatabase.CanDrawCalendarTask(slot))
        {
            if (this.timeCoroutine != null)
            {
                StopCoroutine(this.timeCoroutine);
            }

            this.endTimeTimeText.gameObject.SetActive(false);
            this.goButton.SetActive(false);
        }
        timeGo.SetActive(false);
    }

    private void SetButtonCost()
    {
        // The video option shows only when an ad is ready and the database allows videos for this
        // mode. Otherwise the gem price shows.
        bool hasVideoAndEnabled = AdvertisementManager.Instance.HasRewardedVideo() && (this.isCalendar ? GameData.Instance.dailyTasksDatabase.calendarAllowRewardedVideo : GameData.Instance.dailyTasksDatabase.allowRewardedVideo);
        goVideo.SetActive(hasVideoAndEnabled);
        goGems.SetActive(!hasVideoAndEnabled);
    }

    /// <summary>
    /// One button serves both actions: a claimable trophy collects its reward, and anything else is
    /// a reroll.
    /// </summary>
    public void ButtonPress()
    {
        if (trophy.IsReadyToClaim())
        {
            CollectReward();
        }
        else
        {
            Reset();
        }
    }

    /// <summary>
    /// Collect reward of task
    /// </summary>
    private void CollectReward()
    {
        // RewardGiven is attached before Collect, so it is in place however the reward type raises
        // OnCollected.
        dailyTask.rewardType.OnCollected += RewardGiven;
        dailyTask.rewardType.Collect(dailyTask.reward, dailyTask.amount, 1, rewardPanel);
    }

    /// <summary>
    /// Runs once the reward type reports collection. GameData records the claim for this slot and
    /// Refresh shows the next state.
    /// </summary>
    private void RewardGiven()
    {
        if (this.isCalendar)
        {
            GameData.Instance.CollectCalendarTaskReward(this.slot);
        }
        else
        {
            GameData.Instance.CollectDailyTaskReward(this.slot, isBigTask);
        }
        Refresh();
    }

    private void Reset()
    {
        // The video button is still shown but no ad is ready, so this press only switches the
        // buttons to the gem price.
        if (goVideo.activeSelf && !AdvertisementManager.Instance.HasRewardedVideo())
        {
            SetButtonCost();
        }
        else if (goVideo.activeSelf)
        {
            // The ad result is always reported. Only a successful view sends the reset event and
            // draws a new task, and the buttons are re-evaluated either way.
            AdvertisementManager.Instance.ShowRewardedVideo(delegate(bool result) {
                var specificEvent = new EventBuilder();
                specificEvent.AddParam("placement", "reward");
                specificEvent.AddParam("type", this.isCalendar ? "calendarDailyTask" : "dailyTask");
                specificEvent.AddParam("success", result ? 1 : 0);
                SWRVE.SWRVE.SendEvent("ads.watch", specificEvent);

                if (result)
                {
                    var resetTaskEvent = new EventBuilder();
                    resetTaskEvent.AddParam("taskID",dailyTask.id);
                    if (this.isCalendar)
                    {
                        SWRVE.SWRVE.SendEvent("dailyLogin.calendarDailyTaskReset", resetTaskEvent);
                    }
                    else
                    {
                        SWRVE.SWRVE.SendEvent("dailyLogin.dailyTaskReset", resetTaskEvent);
                    }

                    // Reset Task
                    if (this.isCalendar)
                    {
                        GameData.Instance.dailyTasksDatabase.DrawCalendarTask(this.slot);
                    }
                    else
                    {
                        GameData.Instance.dailyTasksDatabase.DrawTask(this.slot, isBigTask);
                    }
                }
                SetButtonCost();
            });
        }
        else
        {
            // Equal gems are enough, so a cost of 10 with 10 gems rerolls. The reset event is sent
            // before the gems are spent and the task is drawn.
            if (this.rerollCost <= GameData.Instance.getGems())
            {
                EventBuilder resetTaskEvent = new EventBuilder();
                resetTaskEvent.AddParam("taskID", dailyTask.id);
                if (this.isCalendar)
                {
                    SWRVE.SWRVE.SendEvent("dailyLogin.calendarDailyTaskReset", resetTaskEvent);
                }
                else
                {
                    SWRVE.SWRVE.SendEvent("dailyLogin.dailyTaskReset", resetTaskEvent);
                }

                GameData.Instance.spendGems(this.rerollCost);
                if (this.isCalendar)
                {
                    GameData.Instance.dailyTasksDatabase.DrawCalendarTask(this.slot);
                }
                else
                {
                    GameData.Instance.dailyTasksDatabase.DrawTask(this.slot, isBigTask);
                }
            }
            else
            {
                // Passes the shortfall: a cost of 10 with 4 gems passes 6.
                GameData.Instance.notEnoughGemsForPurchase(this.rerollCost - GameData.Instance.getGems());
            }
        }
    }

    /// <summary>
    /// Task end timer
    /// </summary>
    /// <returns></returns>
    private IEnumerator UpdateTimer()
    {
        // Remaining seconds are recomputed on each wake. Once they go negative, the timer is
        // hidden and the coroutine ends, while exactly 0 still shows 0S.
        while (true)
        {
            long timeleft = endTime - Utils.getPlayerTimestamp();
            if (timeleft < 0)
            {
                this.timeGo.SetActive(false);
                break;
            }

            TimeSpan timeSpan = TimeSpan.FromSeconds(timeleft);
            // Units round up: 3.2 days shows 4D, 1.5 hours shows 2H and 90 seconds shows 2M.
            if (timeSpan.TotalDays >= 3)
            {
                this.time.text = Mathf.CeilToInt((float)timeSpan.TotalDays) + "D";
                yield return new WaitForSeconds(timeSpan.Hours * 3600);
            }
            else if (timeSpan.TotalHours >= 1)
            {
                this.time.text = Mathf.CeilToInt((float)timeSpan.TotalHours) + "H";
                yield return new WaitForSeconds(timeSpan.Minutes * 60);
            }
            else if (timeSpan.TotalMinutes >= 1)
            {
                this.time.text = Mathf.CeilToInt((float)timeSpan.TotalMinutes) + "M";
                yield return new WaitForSeconds(timeSpan.Seconds);
            }
            else
            {
                this.time.text = Mathf.CeilToInt(timeleft) + "S";
                yield return new WaitForSeconds(1);
            }
        }
    }

    /// <summary>
    /// Calendar end timer
    /// </summary>
    /// <returns></returns>
    private IEnumerator UpdateEndTime()
    {
        // The localized prefix is built once and prepended on every update.
        string localizedEndTimeText = Localizer.text("REFRESH_NOW") + ":\n";

        while (true)
        {
            long timeleft = endTime - Utils.getPlayerTimestamp();
            if (timeleft < 0)
            {
                this.endTimeTimeText.gameObject.SetActive(false);
                break;
            }

            TimeSpan timeSpan = TimeSpan.FromSeconds(timeleft);
            StringBuilder builder = new StringBuilder();

            builder.Append(localizedEndTimeText);

            // Hours use TotalHours, so days are folded in. Minutes and seconds are zero-padded,
            // and seconds appear only under a day. Example: 3725 seconds shows 1H 02M 05S and
            // 90000 seconds shows 25H 00M.
            if (timeSpan.TotalHours >= 1)
            {
                builder.Append((int)timeSpan.TotalHours + "H ");
            }

            if (timeSpan.TotalMinutes >= 1)
            {
                if (timeSpan.Minutes < 10)
                {
                    builder.Append("0");
                }

                builder.Append(timeSpan.Minutes + "M ");
            }

            if (timeSpan.TotalDays < 1)
            {
                if (timeSpan.Seconds < 10)
                {
                    builder.Append("0");
                }

                builder.Append(timeSpan.Seconds + "S");
            }

            endTimeTimeText.text = builder.ToString();

            // Under a day, or when the minutes component is 0, the label updates every second.
            if ((timeSpan.TotalDays < 1) || (timeSpan.Minutes == 0))
            {
                yield return CoroutineUtils.General.WaitFor1000Ms;
            }
            else
            {
                yield return new WaitForSeconds(timeSpan.Minutes);
            }
        }
    }
}
