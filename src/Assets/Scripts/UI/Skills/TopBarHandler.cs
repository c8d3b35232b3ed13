/*
 * ShowXp writes a level and a fill; OnEnable and RevertToPreviousAfterUpgradeClose load the
 * profile's level and progress and match the preview fill to the real one, and setUpgradedXpValue
 * moves only the preview fill.
 */
using UnityEngine;
using UnityEngine.UI;

// The menu's top bar: the player's level and XP bar, with a second fill that previews the XP an upgrade would give.
public class TopBarHandler : MonoBehaviour
{
    public Text LevelText;
    public Image XpFill;
    public Image UpgradeXpFill;

    void OnEnable()
    {
        RevertToPreviousAfterUpgradeClose();
    }

    public void ShowXp(int level, float progress)
    {
        LevelText.text = level.ToString();
        XpFill.fillAmount = progress;
    }

    public void setUpgradedXpValue(int upgradedXp)
    {
        int level = GameData.Instance.getPlayerLevel();
        int xp = GameData.Instance.getPlayerXp();
        bool levelUp = GameData.Instance.getPlayerLevelAfterAdd(upgradedXp, level, xp) > level;
        // A gain that reaches the next level fills the preview completely instead of showing
        // progress within the new level.
        UpgradeXpFill.fillAmount = levelUp ? 1.0f : GameData.Instance.getPlayerLevelProgressAfterAdd(upgradedXp, level, xp);
    }

    public void RevertToPreviousAfterUpgradeClose()
    {
        ShowXp(GameData.Instance.getPlayerLevel(), GameData.Instance.getPlayerLevelProgress());
        // The preview fill matches the real one, so it shows no gain.
        UpgradeXpFill.fillAmount = XpFill.fillAmount;
    }

    public void SetUpgradeFillActive(bool active)
    {
        UpgradeXpFill.gameObject.SetActive(active);
    }
}
