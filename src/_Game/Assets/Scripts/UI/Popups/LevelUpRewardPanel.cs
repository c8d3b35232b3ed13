/*
 * Runs the level-up reward sequence on a shared RewardPanelHandler, one level at a time. The level
 * rewarded is one past the last level whose reward was granted. On enable the panel hides if that
 * level is above the player's level. Otherwise it picks a not-yet-owned skill unlocked at that
 * level, falling back to coins set by level thresholds. It then animates the header and registers
 * callbacks for the delayed 3D reward and the continue button. ContinueClicked grants and records
 * the level, then reopens the panel while more levels are owed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpRewardPanel : MonoBehaviour
{
	[Header("REWARD LevelUp")]
	public GameObject CurrencyReward;
	public GameObject GemsReward;
	public Text CurrencyAmountText;
	
	public RewardPanelHandler rewardPanel;
	/// <summary>
	/// Parallel to RewardedCoinsLevelThresholds: amount i applies from threshold i upward, so
	/// thresholds should ascend.
	/// </summary>
	public int[] RewardedCoinsAmounts;
	public int[] RewardedCoinsLevelThresholds;
	private Skill rewardedSkill;
	
	void Awake()
	{
		//resource attributes
		RewardedCoinsAmounts = SWRVE.GetResourceAttributeArray<int>("Player", "RewardedCoinsAmounts", RewardedCoinsAmounts);
		RewardedCoinsLevelThresholds = SWRVE.GetResourceAttributeArray<int>("Player", "RewardedCoinsLevelThresholds", RewardedCoinsLevelThresholds);
	}
	
	void OnEnable()
	{
		int rewardedLevel = getRewardedLevel();
		int playerLevelOnServer = GameData.Instance.getPlayerLevel();
		// Nothing is owed yet, or the debug flag is set, so the panel closes at once.
		if (rewardedLevel > playerLevelOnServer || GameData.Instance.DebugDisableLevelUpPopup)
		{
			rewardPanel.Hide(gameObject);
			return;
		}

		List<Skill> allSkills = GameData.Instance.getSkills().SkillsDictionary.Values.ToList();
		// Finds the first level-unlocked skill whose requirement equals the rewarded level; null
		// if there is none.
		this.rewardedSkill = allSkills.Find(x => x.IsUnlockedByLevel && x.LevelRequirement == rewardedLevel);

		List<string> boughtSkillsIds = GameData.Instance.GetBoughtSkillsIds();
		// A skill the player already owns falls back to a coin reward.
		if (this.rewardedSkill != null && boughtSkillsIds.Contains(this.rewardedSkill.Id))
		{
			this.rewardedSkill = null;
		}
		
		rewardPanel.FlagHeaderText.text = Localizer.text("LEVEL_UP");
		CurrencyReward.SetActive(false);
		GemsReward.SetActive(false);
		rewardPanel.baseOnEnable();
		// The handler calls this back with a delay once the chest is tapped.
		rewardPanel.Delayed3DReward = new RewardPanelHandler.DelayedReward(DelayedRewardCoroutine);
		rewardPanel.ContinueClickedAction = ContinueClicked;

		// animation
		StartCoroutine(levelUpAnimation());
	}

	private IEnumerator levelUpAnimation()
	{
		rewardPanel.scalePanelAndBg();

		yield return new WaitForSeconds(rewardPanel.ShowDelay);

		AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_SHOW);
		rewardPanel.HeaderUpText.gameObject.SetActive(true);
		rewardPanel.RankIcon.gameObject.SetActive(false);
		rewardPanel.InfoParent.gameObject.SetActive(true);

		// The header first shows the previous level, then after 0.7 s switches to the new one with
		// a punch effect.
		rewardPanel.HeaderUpText.text = ( getRewardedLevel() - 1 ).ToString();
		yield return CoroutineUtils.General.WaitFor700Ms;

		AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_STAR_2);
		rewardPanel.HeaderUpText.text = getRewardedLevel().ToString();
		rewardPanel.visualScaleAndPunch(rewardPanel.HeaderUpText.gameObject);

		yield return CoroutineUtils.General.WaitFor500Ms;
		rewardPanel.visualMoveInfo();
		
		yield return CoroutineUtils.General.WaitFor500Ms;

		rewardPanel.ChestParent.SetActive(true);
		
		yield return CoroutineUtils.General.WaitFor250Ms;
		rewardPanel.TapToOpenButton.SetActive(true);
	}
	
	/// <summary>
	/// Adapts the handler's delegate so the coroutine runs on this component.
	/// </summary>
	private void DelayedRewardCoroutine(float delay)
	{
		StartCoroutine(delayedShow3DReward(delay));
	}
	
	public IEnumerator delayedShow3DReward(float delay)
	{
		yield return new WaitForSeconds(delay);

		GameObject reward;
		if (this.rewardedSkill != null)
		{
			rewardPanel.RewardParent.SetActive (true);
			rewardPanel.skills3DPreview.SetSkill (this.rewardedSkill, false);
			reward = rewardPanel.RewardParent;
		}
		else
		{
			CurrencyReward.SetActive(true);
			CurrencyAmountText.text = "x " + getCoinsAmount();
			reward = CurrencyReward;
		}

		Hashtable hashtable = new Hashtable();
		hashtable.Add("scale", new Vector3(1f, 1f, 1f));
		hashtable.Add("time", 0.8f);
		hashtable.Add("islocal", true);
		hashtable.Add("easetype", iTween.EaseType.easeOutBack);
		hashtable.Add("delay", 0.02f);

		// Scales the chosen reward up to 1 over 0.8 s with an overshoot.
		iTween.ScaleTo(reward, hashtable);

		rewardPanel.RewardParticles.gameObject.SetActive(true);

		yield return CoroutineUtils.General.WaitFor1200Ms;
		rewardPanel.visualScaleAndMoveChest();

		yield return CoroutineUtils.General.WaitFor800Ms;
		// The description depends on whether a skill or coins were awarded.
		bool isSkillAwarded = this.rewardedSkill != null;
		rewardPanel.setDescription(isSkillAwarded, this.rewardedSkill);

		yield return CoroutineUtils.General.WaitFor1000Ms;
		rewardPanel.showContinueButtonAndEnableFadeButton();
	}

	/// <summary>
	/// Scans thresholds from highest down and takes the first not above the level, e.g. thresholds
	/// {1,10,20} with amounts {50,100,200} at level 15 give 100. A level below every threshold gets
	/// the first amount.
	/// </summary>
	private int getCoinsAmount(){
		int level = getRewardedLevel();
		for(int i = RewardedCoinsLevelThresholds.Length-1;i>=0;i--)
		{
			if(level>=RewardedCoinsLevelThresholds[i])
			{
				return RewardedCoinsAmounts[i];
			}
		}
		return RewardedCoinsAmounts[0];
	}
	
	private int getRewardedLevel(){
		// E.g. a last granted reward of level 4 means level 5 is rewarded now.
		return GameData.Instance.getPlayerLevelRewardGiven()+1;
	}
	
	public void ContinueClicked()
	{
		// Read before setPlayerLevelRewardGiven changes the value it depends on.
		int rewardedLevel = getRewardedLevel();

		if (this.rewardedSkill == null)
		{
			// Coins are granted only here, on continue, not when they are shown.
			GameData.Instance.addCoins (getCoinsAmount (), "LevelUpReward", true);
		}
		else
		{
			GameData.Instance.AddBoughtSkillId (this.rewardedSkill.Id);
		}
		
		//save recieved level
		GameData.Instance.setPlayerLevelRewardGiven(rewardedLevel);
		GameData.Instance.savePlayerData();
		
		rewardPanel.Hide(gameObject);
		
		//in case of farming - doing it recursivly
		if(rewardedLevel<GameData.Instance.getPlayerLevel())
		{
			rewardPanel.ShowDelay = 0.5f;
			rewardPanel.Show(gameObject);
		}
	}
	
	public void Show()
	{
		rewardPanel.Show(gameObject);
	}
	
	public void Hide()
	{
		CurrencyReward.gameObject.SetActive(false);
		rewardPanel.Hide(gameObject);
	}
}
