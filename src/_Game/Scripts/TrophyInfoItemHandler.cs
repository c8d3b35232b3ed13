/*
 * Fills one trophy reward row from Reward in Start, so Reward must be assigned before the row's
 * first frame. A locked skill gets a half-transparent icon with the grayscale material and no
 * checkmark.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrophyInfoItemHandler : MonoBehaviour
{
    [HideInInspector]
    public CollectionsReward Reward;

    public GameObject CheckMark;
    public Text TierLevelText;
    public Image TierLevelIcon;
    public Image RewardImage;
    public Text RewardTitle;

    public Material GrayScaleUIMaterial;

    void Start()
    {
        bool isSkillUnlocked = !Reward.skill.IsLocked();
        CheckMark.SetActive(isSkillUnlocked);
        RewardImage.color = isSkillUnlocked ? Color.white : new Color(1, 1, 1, 0.5f);
        RewardImage.material = isSkillUnlocked ? null : GrayScaleUIMaterial;
        TierLevelText.text = Reward.amount.ToString();
        TierLevelIcon.sprite = Reward.tier.ClaimedEmblemSprite;
        RewardImage.sprite = Reward.skill.Icon;
        // Runs after the sprite is set so the image takes that sprite's size.
        RewardImage.SetNativeSize();
        RewardTitle.text = Reward.skill.GetName();
    }
}
