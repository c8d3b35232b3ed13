/*
 * A popup that lists trophy rewards and per-tier token multipliers, with a spring scale-in each
 * time it opens. OnEnable fills in the multipliers, builds the reward rows only while the
 * container is empty, and sets the Android back action to hide MainObject. OnDisable clears that
 * action.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TrophyInfoPopupHandler : MonoBehaviour
{
    [Header("Scene References")]
    public GameObject MainObject;
    public TrophyInfoItemHandler TrophyInfoItemTemplate;
    public GameObject UnlockItemsUIContainer;

    public PioneerTrophies Trophies;
    public Text[] RewardCardsMultiplierTexts = new Text[0];
    public TrophyTier[] TrophyTiers = new TrophyTier[0];

    private void OnEnable()
    {
        // The template stays hidden; only its clones are switched on.
        TrophyInfoItemTemplate.gameObject.SetActive(false);
        SetRewardCardsMultiplierTexts();
        SetUnlockItemsToShow();
        // Scale is reset first so ScaleFrom starts from normal size on each open.
        transform.localScale = Vector3.one;
        iTween.ScaleFrom(gameObject, iTween.Hash("easeType", iTween.EaseType.spring, "scale", new Vector3(2.5f, 2.5f, 2.5f), "time", 0.25f, "islocal", true, "movetopath", false, "ignoretimescale", true));

        GameData.Instance.setAndroidBackButtonAction(() => { MainObject.gameObject.SetActive(false); });

    }

    private void SetUnlockItemsToShow()
    {
        // Rows are built only while the container is empty, so later opens reuse them.
        if (UnlockItemsUIContainer.transform.childCount == 0)
        {
            // The sort key is tier rank plus amount/1000; e.g. silver 5 gives 1.005 and comes
            // before gold 2 at 2.002, and tiers stay grouped while amounts are under 1000.
            var rewards = Trophies.RewardsForCollection.OrderBy(x => TierOrder(x) + (x.amount / 1000d)).ToArray();

            for (var i = 0; i < rewards.Length; i++)
            {
                var UITrophyInfoItem = Instantiate(TrophyInfoItemTemplate, UnlockItemsUIContainer.transform);
                UITrophyInfoItem.Reward = rewards[i];
                UITrophyInfoItem.gameObject.SetActive(true);
            }
        }
    }

    private int TierOrder(CollectionsReward collectionsReward)
    {
        // Matching ignores case; names containing neither word sort first.
        if (collectionsReward.tier.NameId.ToLower().Contains("silver"))
            return 1;
        if (collectionsReward.tier.NameId.ToLower().Contains("gold"))
            return 2;
        return 0;
    }

    private void SetRewardCardsMultiplierTexts()
    {
        // Needs at least three entries in both arrays.
        for (var i = 0; i < 3; i++)
        {
            RewardCardsMultiplierTexts[i].text = "x" + TrophyTiers[i].TokensRewarded;
        }
    }

    void OnDisable()
    {
        GameData.Instance.setAndroidBackButtonAction(null);
    }

    public void ClosePopup()
    {
        MainObject.SetActive(false);
    }
}
