/*
 * Rewards wait here until Show, which grants them to GameData while drawing them, saves the player
 * data once and then forgets them; Close only hides the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Gives the player a trophy's reward: the skill cards and gems added before Show, each card shown with its amount.
public class CardsGivingPanelHandler : MonoBehaviour
{
	public Text HeaderText;
	public Image TrophyIcon;
	public Transform CardsParent;
	public GameObject SkillCardPrefab;
	public GameObject GemsReward;
	public Text GemsAmountText;

	private readonly Dictionary<Skill, int> skillCards = new Dictionary<Skill, int>();
	private int gems;

	/// <summary>
	/// Amounts for the same skill add up: TryGetValue leaves current at 0 for a new skill, so
	/// adding 2 and then 3 gives one card showing 5.
	/// </summary>
	public void AddSkillCard(Skill skill, int amount)
	{
		int current;
		skillCards.TryGetValue(skill, out current);
		skillCards[skill] = current + amount;
	}

	public void AddGems(int amount)
	{
		gems += amount;
	}

	public void Show(Trophy trophy)
	{
		gameObject.SetActive(true);
		HeaderText.text = Localizer.text(trophy.DescriptionId);
		TrophyIcon.sprite = trophy.Icon;

		// Destroy only takes effect at the end of the frame, so childCount stays the same while
		// the old cards are cleared by index.
		for (int i = 0; i < CardsParent.childCount; i++)
		{
			Destroy(CardsParent.GetChild(i).gameObject);
		}
		foreach (KeyValuePair<Skill, int> card in skillCards)
		{
			GameData.Instance.addTokens(card.Key.Id, card.Value);
			SkillCardHandler cardHandler = Instantiate(SkillCardPrefab, CardsParent).GetComponent<SkillCardHandler>();
			cardHandler.setSkill(card.Key);
			cardHandler.SetMultipleAmount(card.Value);
		}

		GemsReward.SetActive(gems > 0);
		if (gems > 0)
		{
			GameData.Instance.addGems(gems, "Trophy");
			GemsAmountText.text = "+" + gems;
		}
		GameData.Instance.savePlayerData();

		// Emptied after granting, so the next trophy starts from nothing, and a second Show with
		// no new adds grants nothing.
		skillCards.Clear();
		gems = 0;
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
