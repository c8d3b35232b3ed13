/*
 * Shows one trophy as a tile. Refresh reads the trophy's progress and state from GameData, then
 * sets texts, icons and colours and chooses which of the progress, claim and finished sections is
 * visible. Every enabled tile refreshes whenever any trophy completes, and the claim button
 * claims, refreshes and saves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrophyTileHandler : MonoBehaviour
{
    public Text HeaderText;
    public Text DescriptionText;
    public Text ProgressText;
    public Text PercentageOfPlayersText;

    public Image Icon;
    public Image IconBackground;
    public Image ProgressFill;
    public Image LockedIcon;
    public Image Header;

    public GameObject ProgressParent;
    public GameObject ClaimParent;
    public GameObject FinishParent;
    public GameObject Glow;
    public Image Background;
    public Image[] Frames;
    public Image BgTriangle;

    public List<Color> ActiveColors;
    public List<Color> InactiveColors;

    /// <summary>
    /// Grey tint used for locked emblems and for icons of trophies not yet finished.
    /// </summary>
    private static Color grayedOutColor = new Color(0.5f, 0.5f, 0.5f, 0.8f);
    public Trophy Trophy;
    /// <summary>
    /// Invoked by DisplayPercentageHint with this tile; the trophy room subscribes to it to move
    /// its hint here.
    /// </summary>
    public Action<TrophyTileHandler> PercentageHintClicked;

    protected virtual void OnEnable()
    {
        // Any completed trophy refreshes this tile, not just its own trophy, and only while the
        // tile is enabled.
        TrophiesManager.TrophyCompleted += onTrophyCompleted;
    }

    protected virtual void OnDisable()
    {
        TrophiesManager.TrophyCompleted -= onTrophyCompleted;
    }

    private void onTrophyCompleted(Trophy trophy)
    {
        Refresh();
    }

    public void setTrophy(Trophy trophy)
    {
        // Assigning the same trophy again skips the refresh.
        if (Trophy != trophy)
        {
            Trophy = trophy;
            Refresh();
        }
    }

    public void Refresh()
    {
        // Returns early when no trophy is assigned yet.
        if (!Trophy)
        {
            return;
        }

        var progress = GameData.Instance.GetTrophyProgress(Trophy);
        var target = Trophy.TargetValueProgress;
        var isLocked = Trophy.IsLocked();

        string description;

        if (!isLocked)
        {
            description = string.Format(Localizer.text(Trophy.DescriptionId), target);
        }
        else
        {
            var finishedTrophies = GameData.Instance.FinishedTrophiesAmount[Trophy.Tier];
            // For example, a trophy needing 5 finished trophies in its tier, with 3 done, shows 2
            // more needed.
            var missingTrophies = Trophy.AmountOfTrophiesToUnlock - finishedTrophies;
            var tierColor = ColorUtility.ToHtmlStringRGB(Trophy.Tier.TextColor);
            var tierName = Localizer.text(Trophy.Tier.NameId);
            
            description = String.Format(Localizer.text("YOU_NEED_MORE_TROPHIES_TO_UNLOCK"), missingTrophies, tierColor,  tierName);
        }
        
        Header.color = Trophy.Tier.HeaderColor;
        HeaderText.text = Localizer.text(Trophy.Id);
        DescriptionText.text = description;
        ProgressText.text = string.Format("{0}/{1}", progress, target);

        Icon.sprite = Trophy.Icon;

        var progressCompleted = Trophy.IsProgressCompleted();
        var readyToClaim = Trophy.IsReadyToClaim();
        var finished = Trophy.IsFinished();
        // A target of 1 marks a one-shot trophy, which never shows a progress bar.
        var isOneShotTrophy = Trophy.TargetValueProgress == 1;

        FinishParent.SetActive(finished);
        ClaimParent.SetActive(readyToClaim);
        // The progress bar appears only for unlocked, multi-step trophies that are neither ready
        // to claim nor finished.
        ProgressParent.SetActive(!finished && !readyToClaim && !isLocked && !isOneShotTrophy);
        Glow.SetActive(finished);
        Icon.gameObject.SetActive(!isLocked);
        LockedIcon.gameObject.SetActive(isLocked);

        IconBackground.sprite = finished ? Trophy.Tier.ClaimedEmblemSprite : Trophy.Tier.UnclaimedEmblemSprite;
        IconBackground.color = isLocked ? grayedOutColor : Color.white;

        Icon.color = finished ? Color.white : grayedOutColor;

        // The fill is left unchanged once progress is complete; otherwise a progress of 3 out of
        // 10 gives 0.3.
        if (!progressCompleted)
        {
            ProgressFill.fillAmount = (float)progress / target;
        }

        // Both colour lists need at least three entries: background, triangle, then frames.
        var colors = progressCompleted ? ActiveColors : InactiveColors;
        Background.color = colors[0];
        BgTriangle.color = colors[1];

        for (var i = 0; i < Frames.Length; i++)
        {
            Frames[i].color = colors[2];
        }
        
        var percentage = TrophiesManager.GetPercentageOfPlayersThatHaveTrophy(Trophy.Id);
        // Rounded to a whole number, so 12.6 shows as "13%".
        PercentageOfPlayersText.text = Mathf.RoundToInt(percentage) + "%";
    }

    public void ClaimButtonPressed()
    {
        // Saved after refreshing so that the claimed state persists.
        TrophiesManager.ClaimTrophy(Trophy);
        Refresh();
        GameData.Instance.savePlayerData();
    }

    public void DisplayPercentageHint()
    {
        if (PercentageHintClicked != null)
        {
            PercentageHintClicked.Invoke(this);
        }
    }
}
