/*
 * Shows one day of the daily reward track or of an event calendar as a tile. SetReward stores the
 * reward and whether it is a calendar day, and then calls Refresh. Refresh gets the day's state
 * from the DailyReward, applies state colors and marks through ProcessRewardState, and then
 * decides whether to reveal the icon, which reward variant to display, what the amount text says
 * and how to tint the tile. Selected toggles the focus highlight and refreshes, and Select passes
 * the tile's day back to the owning panel.
 */
using UnityEngine;
using UnityEngine.UI;

// Token: 0x02000023 RID: 35
public class DailyRewardTile : MonoBehaviour
{
    // Token: 0x0600021C RID: 540 RVA: 0x0001778D File Offset: 0x0001598D
    public void SetReward(DailyReward InReward, bool InIsEventReward)
    {
        isCalendar = InIsEventReward;
        dailyReward = InReward;
        Refresh();
    }

    // Token: 0x0600021D RID: 541 RVA: 0x0001779C File Offset: 0x0001599C
    public void Refresh(bool inForceCollected = false)
    {
        // A forced refresh only redraws the collected state and returns early, leaving the icon,
        // day text and amount text unchanged.
        if (inForceCollected)
        {
            currentState = DailyRewardState.COLLECTED;
            ProcessRewardState();
            return;
        }
        else
        {
            currentState = dailyReward.GetDailyRewardStatus(isCalendar);
        }

        ProcessRewardState();
        bool flag = true;
        if (isCalendar)
        {
            rewardImage.gameObject.SetActive(true);
            DailyRewardCalendar currentCalendar = GameData.Instance.dailyRewardsDatabase.GetCurrentCalendar();
            if (currentCalendar != null)
            {
                dayText.text = DailyRewards.GetCalendarDate(currentCalendar.startTime, dailyReward.day);
            }

            // The tile's icon is revealed only when this day index and the collected flags allow
            // it. An index of -1, meaning no calendar or one not yet started, always hides the
            // icon.
            int currentCalendarDate = DailyRewards.GetCurrentCalendarDate();
            if (currentCalendarDate == -1)
            {
                flag = false;
            }
            else if (currentCalendarDate < dailyReward.day && dailyReward.day != currentCalendar.dailyRewardsList.Count - 1)
            {
                // A future day is hidden, except for the calendar's last day. The next day is
                // revealed only if today has been collected. For example, with today at index 2,
                // day 3 shows only if day "2" is collected, and day 5 stays hidden.
                if (currentCalendarDate < dailyReward.day - 1 || (currentCalendarDate == dailyReward.day - 1 && !GameData.Instance.IsCalendarCollected((dailyReward.day - 1).ToString())))
                {
                    flag = false;
                }
            }
            else if (currentState == DailyRewardState.COLLECTED)
            {
                // Calendar days that are past or current and already collected hide their icon and
                // show only the checkmark.
                rewardImage.gameObject.SetActive(false);
                flag = false;
            }
        }
        else
        {
            dayText.text = Localizer.text("DAY") + " " + (dailyReward.day + 1);
        }

        bool flag2 = false;
        // The boolean passed to DailyReward's getters picks which of its two reward variants is
        // shown. Calendar rewards with amount 0 switch variant once their skill is unlocked, and
        // regular rewards switch once the daily track has ended at least once.
        if (isCalendar && dailyReward.GetRewardAmount(false) == 0)
        {
            flag2 = dailyReward.GetRewardType(false).IsSkillUnlocked(dailyReward.GetReward(false));
        }
        else if (!isCalendar)
        {
            flag2 = GameData.Instance.GetLastDailyRewardEndedTimes() > 0;
        }

        // The variant also switches when the primary reward's skill can gain no more tokens.
        if (!flag2 && !dailyReward.GetRewardType(false).CanGetTokens(dailyReward.GetReward(false)))
        {
            flag2 = true;
        }

        if (flag)
        {
            rewardImage.sprite = dailyReward.GetRewardType(flag2).GetIcon(dailyReward.GetReward(flag2));
            amountText.gameObject.SetActive(true);
        }
        else
        {
            amountText.gameObject.SetActive(false);
            rewardImage.gameObject.SetActive(false);
            if (currentState == DailyRewardState.ACTIVE)
            {
                // An unrevealed day that is still active shows the question mark in place of the
                // icon.
                questionmark.SetActive(true);
            }
        }

        // An amount of 0 shows the unlock label in place of a "+N" count.
        if (dailyReward.GetRewardAmount(flag2) == 0)
        {
            amountText.text = Localizer.text("BUTTON_UNLOCK");
        }
        else
        {
            amountText.text = "+" + dailyReward.GetRewardAmount(flag2);
        }

        Color color = dailyReward.GetRewardType(flag2).GetColor();
        // A type color with alpha 0, the base class default, counts as no tint. Hidden icons also
        // reset to white.
        if (flag && color.a != 0f)
        {
            rewardImage.color = color;
        }
        else
        {
            rewardImage.color = Color.white;
        }

        // Active and missed days use the reward's own panel color when its alpha is nonzero,
        // overriding the state color set earlier. Only regular tiles dim the icon to 35% alpha.
        if (currentState == DailyRewardState.ACTIVE || currentState == DailyRewardState.MISSED)
        {
            if (dailyReward.GetRewardColor().a != 0f)
            {
                colorPanel.color = dailyReward.GetRewardColor();
            }

            Color color2 = rewardImage.color;
            color2.a = 0.35f;
            if (!isCalendar)
            {
                rewardImage.color = color2;
            }
        }
    }

    // Token: 0x0600021E RID: 542 RVA: 0x00017A5F File Offset: 0x00015C5F
    private void ProcessRewardState()
    {
        // stateColors is indexed by the state enum's integer value, so it needs one color per
        // state in enum order.
        colorPanel.color = stateColors[(int)currentState];
        // All three marks are hidden first, so at most the one for the current state ends up
        // visible. TO_COLLECT and ACTIVE show none.
        checkmark.SetActive(false);
        questionmark.SetActive(false);
        failmark.SetActive(false);
        switch (currentState)
        {
            case DailyRewardState.TO_COLLECT:
            case DailyRewardState.ACTIVE:
                break;
            case DailyRewardState.COLLECTED:
                checkmark.SetActive(true);
                return;
            case DailyRewardState.MISSED:
                failmark.SetActive(true);
                return;
            default:
                return;
        }
    }

    // Token: 0x0600021F RID: 543 RVA: 0x00017A9D File Offset: 0x00015C9D
    public void Selected(bool isSelected)
    {
        focusPanel.SetActive(isSelected);
        // Refresh runs again on every selection change, so the state is re-read from the reward
        // each time.
        Refresh(false);
    }

    // Token: 0x06000220 RID: 544 RVA: 0x00017AAD File Offset: 0x00015CAD
    public void Select()
    {
        // The panel receives the zero-based day index, the same value the day text shows plus one.
        dailyRewardPanel.SelectDay(dailyReward.day);
    }

    // Token: 0x0400034D RID: 845
    public Color[] stateColors;

    // Token: 0x0400034E RID: 846
    public GameObject checkmark;

    // Token: 0x0400034F RID: 847
    public GameObject questionmark;

    // Token: 0x04000350 RID: 848
    public GameObject failmark;

    // Token: 0x04000351 RID: 849
    public Image rewardImage;

    // Token: 0x04000352 RID: 850
    public Text dayText;

    // Token: 0x04000353 RID: 851
    public Text amountText;

    // Token: 0x04000354 RID: 852
    public GameObject focusPanel;

    // Token: 0x04000355 RID: 853
    public Image colorPanel;

    // Token: 0x04000356 RID: 854
    public GameObject holderPanel;

    // Token: 0x04000357 RID: 855
    private DailyReward dailyReward;

    // Token: 0x04000358 RID: 856
    private bool isCalendar;

    // Token: 0x04000359 RID: 857
    private DailyRewardState currentState;

    // Token: 0x0400035A RID: 858
    public DailyRewardPanel dailyRewardPanel;
}
