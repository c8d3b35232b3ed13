using UnityEngine;
using UnityEngine.UI;

// Shows the skill cards that a daily reward or task gave: the skill, its name and description, and how many cards.
public class DailyRewardContent : MonoBehaviour
{
    public RewardPanelHandler rewardPanel;
    public Text amountText;

    private Skill rewardedSkill;

    public void ShowCollectionReward(Skill skill, string amount)
    {
        rewardedSkill = skill;
        amountText.text = amount;
        rewardPanel.Show(gameObject);
    }

    private void OnEnable()
    {
        rewardPanel.ContinueClickedAction = Hide;
        rewardPanel.baseOnEnable();
        rewardPanel.RewardParent.SetActive(true);
        rewardPanel.skills3DPreview.SetSkill(rewardedSkill, true);
        rewardPanel.setDescription(true, rewardedSkill);
        rewardPanel.showContinueButtonAndEnableFadeButton();
    }

    public void Hide()
    {
        rewardPanel.Hide(gameObject);
    }
}
