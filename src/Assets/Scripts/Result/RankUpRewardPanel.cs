/*
 * Runs the rank-up reward popup, handing out one rank reward per pass. On enable it clamps the
 * player's rank to the next rank awaiting a reward and hides the popup if that rank is not reached
 * yet. Otherwise it loads the old and new rank icons and resolves the reward, turning an already
 * owned skill into coins. It then plugs ContinueClicked and DelayedRewardCoroutine into the shared
 * RewardPanelHandler and starts the icon animation. ContinueClicked grants the reward, advances
 * and saves the stored given-rank counter, and shows the panel again while ranks remain
 * unrewarded. Chest rewards go to ChestOpeningPanel instead.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RankUpRewardPanel : MonoBehaviour 
{
    [Header("REWARD RankUp")]
    public Groups3DObjects Objects3D;
    public ChestOpeningPanelHandler ChestOpeningPanel;
    public RewardPanelHandler rewardPanel;
    public GameObject CurrencyRewardSC;
    public Text CurrencyAmountTextSC;
    public GameObject CurrencyRewardHC;
    public Text CurrencyAmountTextHC;
    
    [HideInInspector]
    public Action OnContinue;
    
    private CustomReward currentReward;
    private Sprite prevRankSprite;
    private Sprite nextRankSprite;
    
    /// <summary>
    /// Debug helper: parsing "3" sets the given-rank counter to 2 and adds the points for rank 3,
    /// so rank 3 becomes the next reward. The rootCount filter keeps only panel instances that
    /// belong to a loaded scene.
    /// </summary>
    public static void testRankUp(string obj) 
    {
        var rank = int.Parse(obj);

        GameObject panelGameObj = Resources.FindObjectsOfTypeAll<RankUpRewardPanel>().Where(x => x.gameObject.scene.rootCount > 0).FirstOrDefault().gameObject;

        GameData.Instance.setPlayerRankRewardGiven(rank - 1);
        GameData.Instance.addPlayerRankPoints(GameData.Instance.getRankPointsToLevel(rank));
        panelGameObj.GetComponent<RankUpRewardPanel>().rewardPanel.Show(panelGameObj);

    }

    /// <summary>
    /// Maps the reward's string name to an equipment id, then to that id's specs.
    /// </summary>
    private static EquipmentSpecs GetRewardSkillSpecs(CustomReward reward)
    {
        var skillId = ListConfig<EquipmentSpecs, EquipmentIds>.getIdByStringId(reward.rewardName);
        var equipmentSpecs = ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(skillId);
        return equipmentSpecs;
    }
	
    void OnEnable()
    {
        // Example: given counter 2 and player rank 5 gives rewardedRank 3, so playerRank is
        // clamped to 3 and the popup shows rank 3; with player rank 2 it would hide.
        int rewardedRank = getRewardedRank();
        int playerRank = GameData.Instance.getPlayerRankLevel();
        playerRank = Math.Min(playerRank, rewardedRank);
        bool shouldHide = rewardedRank > playerRank;
        if (shouldHide || GameData.Instance.DebugDisableRankUpPopup)
        {
            rewardPanel.Hide(gameObject);
            return;
        }

        // The icons swap from rank playerRank-1 to rank playerRank during the animation.
        prevRankSprite = Resources.Load<Sprite>(GameData.Instance.getPlayerRankIconPath(playerRank - 1));
        nextRankSprite = Resources.Load<Sprite>(GameData.Instance.getPlayerRankIconPath(playerRank));
        
        rewardPanel.HeaderUpText.gameObject.SetActive(false);
        rewardPanel.RankIcon.gameObject.SetActive(true);
        rewardPanel.RankIcon.sprite = prevRankSprite;
        
        currentReward = GameData.Instance.getPlayerRankReward(playerRank, false);

        if (currentReward == null || currentReward.rewardType == RewardType.REWARD_NONE)
        {
            Debug.LogWarning("Reward is none but RankUpRewardPanel is triggered");
            gameObject.SetActive(false);
            return;
        }
        var boughtSkills =  GameData.Instance.GetBoughtSkillsIds();
        // The reward's own type is changed, so its amount is then paid out as coins.
        if (currentReward.rewardType == RewardType.REWARD_SKILL && boughtSkills.Contains(GetRewardSkillSpecs(currentReward).Skill.Id))
        {
            currentReward.rewardType = RewardType.REWARD_COINS;
        }
        rewardPanel.FlagHeaderText.text = Localizer.text("RANK_UP");
        CurrencyRewardSC.SetActive(false);
        CurrencyRewardHC.SetActive(false);

        // These callbacks are set before baseOnEnable so the shared panel calls back into this
        // class.
        rewardPanel.ContinueClickedAction = ContinueClicked;       
        rewardPanel.Delayed3DReward = DelayedRewardCoroutine;

        rewardPanel.baseOnEnable();
        StartCoroutine(rankUpAnimation());

        CrashlyticsHelper.Log("Live Events - Player ranks up to " + playerRank + " rank");
        CrashlyticsHelper.SetKeyValue("PlayerRankedTo", playerRank);
    }

    private IEnumerator rankUpAnimation()
    {
        // Timeline: ShowDelay, then sound and info, 700 ms until the icon swaps, 500 ms until the
        // info moves, 500 ms until the reward branch, and 250 ms until the tap button appears.
        rewardPanel.scalePanelAndBg();

        yield return new WaitForSeconds(rewardPanel.ShowDelay);

        AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_SHOW);
        
        rewardPanel.InfoParent.gameObject.SetActive( true );
        rewardPanel.RankIcon.sprite = prevRankSprite;

        yield return CoroutineUtils.General.WaitFor700Ms;
        AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_STAR_2);

        rewardPanel.RankIcon.sprite = nextRankSprite;

        yield return  CoroutineUtils.General.WaitFor500Ms;
        rewardPanel.visualMoveInfo();
        
        yield return CoroutineUtils.General.WaitFor500Ms;

        // The chest panel gets a single chest config and calls ContinueClicked, so the given-rank
        // counter still advances for chest rewards.
        if (currentReward.rewardType == RewardType.REWARD_CHEST)
        {
            rewardPanel.ChestParent.SetActive(false);
            ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest> {
                Resources.Load<TokenCurrencyChest>(currentReward.getChestFilename())
            };
            ChestOpeningPanel.SendPurchaseAnalytics = false;
            ChestOpeningPanel.gameObject.SetActive(true);

            ChestOpeningPanel.ContinueButtonAction = ContinueClicked;
            ChestOpeningPanel.SkipDoubleChestButtonOnce = true;

            // Not to show on chest popup if reward is chest (chest is reward as well)
            rewardPanel.TapToOpenButton.SetActive(false);
            rewardPanel.FadeButton.gameObject.SetActive(false);
        }
        else
            rewardPanel.ChestParent.SetActive(true);
            
        yield return CoroutineUtils.General.WaitFor250Ms;

        // The tap-to-open button is only shown for non-chest rewards; chests use the chest panel's
        // own flow.
        if (currentReward.rewardType != RewardType.REWARD_CHEST)
            rewardPanel.TapToOpenButton.SetActive(true);
    }

    /// <summary>
    /// Handed to rewardPanel as Delayed3DReward; the coroutine runs on this component.
    /// </summary>
    private void DelayedRewardCoroutine(float delay) {
        StartCoroutine (delayedShow3DReward (delay));
    }

    /// <summary>
    /// Activates the object for the reward type and scales it to unit local scale over 0.8 s with
    /// an overshoot ease. After further waits it moves the chest, adds a skill description, and
    /// finally shows the continue button.
    /// </summary>
    public IEnumerator delayedShow3DReward(float delay)
    {
        yield return new WaitForSeconds(delay);
                
        GameObject reward = null;
        Skill rewardedSkill = null;

        if (currentReward.rewardType == RewardType.REWARD_SKILL)
        {
            rewardedSkill = GetRewardSkillSpecs(currentReward).Skill;
            rewardPanel.RewardParent.SetActive(true);

            rewardPanel.skills3DPreview.SetSkill(rewardedSkill, true);
            reward = rewardPanel.RewardParent;
        }
        else if (currentReward.rewardType == RewardType.REWARD_GEMS)
        {
            CurrencyRewardHC.SetActive(true);
            CurrencyAmountTextHC.text = "x " + currentReward.amount;
            reward = CurrencyRewardHC;
        }
        else if (currentReward.rewardType == RewardType.REWARD_COINS)
        {
            CurrencyRewardSC.SetActive(true);
            CurrencyAmountTextSC.text = "x " + currentReward.amount;
            reward = CurrencyRewardSC;
        }

        iTween.ScaleTo(reward, new Hashtable () {
            {"scale",new Vector3(1,1,1)},
            {"time", 0.8f},
            {"islocal", true},
            {"easetype", iTween.EaseType.easeOutBack},
            {"delay", 0.02f}
        });
        
        rewardPanel.RewardParticles.gameObject.SetActive(true);
        
        yield return CoroutineUtils.General.WaitFor1200Ms;
        rewardPanel.visualScaleAndMoveChest();

        yield return CoroutineUtils.General.WaitFor800Ms;
        // Only skill rewards get a description.
        bool isSkillAwarded = currentReward.rewardType == RewardType.REWARD_SKILL;

        if (isSkillAwarded && rewardedSkill != null) {
            rewardPanel.setDescription(isSkillAwarded, rewardedSkill);
        }

        yield return  CoroutineUtils.General.WaitFor1000Ms;
        rewardPanel.showContinueButtonAndEnableFadeButton();
    }

    /// <summary>
    /// The next rank whose reward has not been handed out yet.
    /// </summary>
    private int getRewardedRank()
    {
        return GameData.Instance.getPlayerRankRewardGiven() + 1;
    }

    /// <summary>
    /// Chest rewards add nothing here; only coins, gems and skills are granted in this method.
    /// </summary>
    private void ContinueClicked()
    {
        int rewardedRank = getRewardedRank();

        if (currentReward.rewardType == RewardType.REWARD_COINS)
            GameData.Instance.addCoins(currentReward.amount, "RankUpReward", true);
        else if (currentReward.rewardType == RewardType.REWARD_GEMS)
            GameData.Instance.addGems(currentReward.amount, "RankUpReward", true);
        else if (currentReward.rewardType == RewardType.REWARD_SKILL)
        {
            var rewardSkill = GetRewardSkillSpecs(currentReward).Skill;
            GameData.Instance.AddBoughtSkillId(rewardSkill.Id);
        }

        // The counter is advanced before saving, so the same rank is never granted twice.
        GameData.Instance.setPlayerRankRewardGiven(rewardedRank);
        GameData.Instance.savePlayerData();
        Hide();
        // Example: the counter was 2 and the player is rank 5. After rank 3 is granted, 3 < 5, so
        // the panel opens again after 0.5 s for rank 4. ShowDelay stays 0.5 after that.
        if (rewardedRank < GameData.Instance.getPlayerRankLevel())
        {
            rewardPanel.ShowDelay = 0.5f;
            rewardPanel.Show(gameObject);
        }
        // One-shot callback, cleared after it is invoked.
        if (OnContinue != null)
        {
            OnContinue();
            OnContinue = null;
        }
    }

    #region Sevices

    public void Show()
    {
        rewardPanel.Show(gameObject);
    }

    public void Hide()
    {
        // The currency objects are hidden so the next reward starts with none shown.
        CurrencyRewardHC.gameObject.SetActive(false);
        CurrencyRewardSC.gameObject.SetActive(false);
        rewardPanel.Hide(gameObject);
    }
    #endregion
}
