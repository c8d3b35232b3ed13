/*
 * Drives a panel that first reveals a skill earned from a collection tier and then, if one is
 * stored, a trophy's card reward. SetReward stores the skill, and OnEnable then gives rewardPanel
 * its callbacks and plays the chest intro. Hide passes the stored trophy to cardsGivingPanel,
 * whose cards SetCardsForCardPanel builds by spreading the trophy's tokens over eligible skills.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AchievementRewardPanel : MonoBehaviour
{
	[Header("REWARD AChievements")]

	 private Skill rewardedSkill;
	
	public RewardPanelHandler rewardPanel;
	public Text rewardDescriptionHeader;
	public CardsGivingPanelHandler cardsGivingPanel;
	
	public GameObject CurrencyRewardSC;
	public GameObject CurrencyRewardHC;

    private Trophy trophy;

    /// <summary>
    /// Finds the panel that sits in a loaded scene, since rootCount &gt; 0 skips prefab assets that
    /// FindObjectsOfTypeAll also returns. It then shows that panel with the Shotgun skill and a
    /// fixed header.
    /// </summary>
    public static void testAchievementUnlock(string obj)
    {
        GameObject panel = Resources.FindObjectsOfTypeAll<AchievementRewardPanel>().FirstOrDefault(x => x.gameObject.scene.rootCount > 0).gameObject;

        panel.GetComponent<AchievementRewardPanel>().SetReward(GameData.Instance.getSkills().Shotgun, "3 BRONZE BADGES");
        panel.GetComponent<AchievementRewardPanel>().rewardPanel.Show(panel);
    }

    /// <summary>
    /// If the player already owns the skill, it is set to null, so OnEnable closes the panel
    /// instead of granting it twice. The header text is set but kept hidden.
    /// </summary>
    public void SetReward(Skill skill, string reason)
	{
		rewardedSkill = skill;
		List< string> boughtSkills = GameData.Instance.GetBoughtSkillsIds();
		if(rewardedSkill != null && boughtSkills.Contains(rewardedSkill.Id)){
				rewardedSkill = null;
		}
		rewardDescriptionHeader.text = reason;
		rewardDescriptionHeader.gameObject.SetActive(false);
	}

	private void OnEnable(){
		// With no skill to reveal, the panel closes at once and no callbacks or animations are set
		// up.
		if(rewardedSkill == null){
			rewardPanel.Hide(this.gameObject);
			return;
		}
		
		rewardPanel.ContinueClickedAction = ContinueClicked;
		rewardPanel.Delayed3DReward = DelayedRewardCoroutine;
		rewardPanel.baseOnEnable();

		CurrencyRewardHC.SetActive(false);
		CurrencyRewardSC.SetActive(false);

		StartCoroutine (levelUpAnimation());
	}

	private void DelayedRewardCoroutine(float delay){
		StartCoroutine (delayedShow3DReward (delay));
	}

	//LEVEL UP
	IEnumerator levelUpAnimation()
	{
		// Chest intro: scale in, wait 500 ms, play the sound and hide the header, rank and info,
		// wait 500 ms, show the chest, wait 250 ms, then show the tap button.
		rewardPanel.scalePanelAndBg();
		rewardPanel.Rewards.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		
		yield return CoroutineUtils.General.WaitFor500Ms;
		AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_SHOW);

		rewardPanel.HeaderUpText.gameObject.SetActive(false);
		rewardPanel.RankIcon.gameObject.SetActive(false);
		rewardPanel.InfoParent.gameObject.SetActive(false);

		yield return CoroutineUtils.General.WaitFor500Ms;
		rewardPanel.ChestParent.SetActive(true);

        yield return CoroutineUtils.General.WaitFor250Ms;
        rewardPanel.TapToOpenButton.SetActive(true);
	}
	
    /// <summary>
    /// Waits delay seconds and shows the 3D skill. It springs RewardParent to full scale over 0.8
    /// s, moves the chest 1.2 s later, sets the description after 0.8 s more, and shows the
    /// continue button after another 1 s.
    /// </summary>
    public IEnumerator delayedShow3DReward(float delay)
    {
        yield return new WaitForSeconds(delay);

        var reward = rewardPanel.RewardParent;
        if (rewardedSkill != null)
        {
            rewardPanel.RewardParent.SetActive(true);
            rewardPanel.skills3DPreview.SetSkill(rewardedSkill, true);
        }
        else
        {
            rewardPanel.Hide(this.gameObject);
            StopCoroutine("delayedShow3DReward");
        }

        iTween.ScaleTo(reward, iTween.Hash(
            "scale", new Vector3(1, 1, 1),
            "time", 0.8f,
            "islocal", true,
            "easetype", iTween.EaseType.spring,
            "delay", .02f));

        rewardPanel.RewardParticles.gameObject.SetActive(true);

        yield return new WaitForSeconds(1.2f);

        rewardPanel.visualScaleAndMoveChest();

        yield return CoroutineUtils.General.WaitFor800Ms;

        bool isSkillAwarded = rewardedSkill != null;
        rewardPanel.setDescription(isSkillAwarded, rewardedSkill);

        yield return CoroutineUtils.General.WaitFor1000Ms;

        rewardPanel.showContinueButtonAndEnableFadeButton();
    }


    public void ContinueClicked()
	{
		GameData.Instance.AddBoughtSkillId(rewardedSkill.Id);
		GameData.Instance.savePlayerData();
        Hide();
	}
	
	public void ShowCollectionReward(Skill skill, string reasonOfTierReward = "")
	{
		if (skill != null)
		{
			SetReward(skill, reasonOfTierReward);
			rewardPanel.Show(this.gameObject);
		}
	}
    
    /// <summary>
    /// Shows this panel with trophy reward
    /// </summary>
    /// <param name="trophy">Trophy that has been awarded</param>
	public void ShowTrophyReward(Trophy trophy)
	{
		if (trophy != null)
		{
			SetCardsForCardPanel(trophy);
			cardsGivingPanel.Show(trophy);
		}
	}
	
    /// <summary>
    /// When a skill exists, the trophy waits in a field so that Hide shows it after the skill
    /// reveal. With no skill, the trophy panel opens at once.
    /// </summary>
    public void ShowCollectionAndTrophyReward(Skill skill, Trophy trophy, string reasonOfTierReward = "")
	{
        this.trophy = trophy;

        if (skill != null)
		{
			SetReward(skill, reasonOfTierReward);
			rewardPanel.Show(this.gameObject);
		}
		else
		{
            ShowTrophyReward(trophy);

        }
	}
	
	/// <summary>
	/// Takes at most the first four eligible skills and hands out tokens one at a time to random
	/// picks, never past a skill's need to reach max. For example, 10 tokens over skills needing 2
	/// and 3 give them 2 and 3, and the 5 left over become gems.
	/// </summary>
	private void SetCardsForCardPanel(Trophy trophy)
	{
		List<Skill> allSkills = GameData.Instance.getSkills().SkillsDictionary.Values.ToList();
		List<Skill> cards = new List<Skill>();

		for (int i = 0; i < allSkills.Count; ++i) 
		{
			if (cards.Count == 4)
				break;

			if (allSkills[i].UpgradePrices.Equals(RarityIds.GALACTIC) && 
				!allSkills[i].IsLocked() && 
				!allSkills[i].AreAllTokensFound() && 
				!allSkills[i].IsMaxLevel())
			{
				cards.Add(allSkills[i]);
			}
		}

		Dictionary<Skill, int> numOfTokensCanBeFound = new Dictionary<Skill, int> ();
		for (int i = 0; i < cards.Count; ++i) 
		{
			Skill skill = cards [i];
			numOfTokensCanBeFound.Add (skill, skill.GetAmountOfTokensNeededToMax());
		}

		Dictionary<Skill, int> cardsDic = new Dictionary<Skill, int> ();
		int numOfTokensToGive = trophy.AmountOfTrophiesToUnlock == 0 ? trophy.Tier.TokensRewarded : trophy.Tier.TokensRewardedSecret;
		
		while (numOfTokensToGive > 0) 
		{
			if (numOfTokensCanBeFound.Count == 0) {
				break;
			}
			
			numOfTokensToGive--;
			int index = Random.Range (0, cards.Count);
			Skill skill = cards [index];
			
			numOfTokensCanBeFound[skill] -= 1;
			if (numOfTokensCanBeFound[skill] == 0) {
				numOfTokensCanBeFound.Remove(skill);
				cards.Remove(skill);
			}
			
			if (!cardsDic.ContainsKey (skill)) {
				cardsDic.Add (skill, 0);	
			}
			cardsDic [skill] += 1;
		}

		foreach (KeyValuePair<Skill, int> kvp in cardsDic)
		{
			cardsGivingPanel.AddSkillCard (kvp.Key, kvp.Value);
		}

		
		if (numOfTokensToGive > 0) {
			cardsGivingPanel.AddGems(numOfTokensToGive);
		}
	}

	public void Hide()
	{
        // ShowTrophyReward ignores null, so the card panel opens only when a trophy was stored.
        // Clearing the field stops a later Hide from showing it again.
        ShowTrophyReward(trophy);
        trophy = null;
        rewardDescriptionHeader.gameObject.SetActive(false);
        rewardPanel.Hide (this.gameObject);
	}
}
