/*
 * Fills a locked-skill info box with an unlock-condition text chosen by how the skill unlocks,
 * plus an unlock button showing the buy cost and a currency icon. Free skills hide the button and
 * resize the box to the text. Awake records the starting size so level-unlocked skills can restore
 * it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LockedSkillHandler : MonoBehaviour
{
	public Sprite HCSprite;
	public Sprite SCSprite;
	public Text AmountText;
	public Image Icon;
	public Button UnlockButton;
	public Text LockedSkillInfo;

	private RectTransform rectTransform;
	private Vector2 startSize;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		startSize = rectTransform.sizeDelta;
	}

	public void SetActionOnClick(System.Action action)
	{
		// Clearing first means repeated calls keep only the latest action.
		UnlockButton.onClick.RemoveAllListeners();
		UnlockButton.onClick.AddListener(() => 
		{
			action();
		});
	}

	public void SetLockedSkill(Skill selectedSkill)
	{
		// Unlocked skills leave every field as the previous call set it.
		if(selectedSkill.IsLocked())
		{
			UnlockButton.gameObject.SetActive(true);
			if(selectedSkill.IsUnlockedByLevel)
			{
				LockedSkillInfo.text = string.Format(Localizer.text("UNLOCK_SKILL_AT_LEVEL"), selectedSkill.LevelRequirement);
				// Only this branch restores the starting size; other branches keep the size left
				// by earlier calls.
				rectTransform.sizeDelta = startSize;
			}
			else if(selectedSkill.IsUnlockedByTrophies)
			{
				var reward = GameData.Instance.getTrophies().GetRewardInformations(selectedSkill);

				var tierName = Localizer.text(reward.tier.NameId);
				// Wraps the tier name in a rich-text color tag using the tier's RGBA hex color.
				var coloredName = "<color=#" + ColorUtility.ToHtmlStringRGBA(reward.tier.TextColor) + ">" + tierName + "</color>";

				LockedSkillInfo.text = string.Format(Localizer.text("LOCKEDBY_TROPHY"), coloredName, reward.amount);
			}
			else
			{
				// Other skills look up their condition id with a "_LONG" suffix.
				LockedSkillInfo.text = Localizer.text(selectedSkill.UnlockConditionStringId + "_LONG");
			}

			if(selectedSkill.BuyCost == 0)
			{
				// The height becomes the info text's height plus 30.
				rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, LockedSkillInfo.GetComponent<RectTransform>().sizeDelta.y + 30);
				UnlockButton.gameObject.SetActive(false);
			}
			
			SetDisplayedCurrency(selectedSkill.BuyCurrency, selectedSkill.BuyCost);
		}
	}

	private void SetDisplayedCurrency(string currencyID, int currencyAmount)
	{
		// Only "HC" selects HCSprite; any other currency id shows SCSprite.
		if (currencyID.Equals ("HC")) {
			Icon.sprite = HCSprite;
		} else {
			Icon.sprite = SCSprite;
		}
		AmountText.text = currencyAmount.ToString ();
	}
}
