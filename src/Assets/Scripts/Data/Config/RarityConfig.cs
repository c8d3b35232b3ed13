/*
 * Holds per-rarity card tuning: upgrade prices, token requirements, XP gain percentages, colours
 * and sounds. Level lookups clamp the level to the array range. RarityConfig overwrites the three
 * arrays through SWRVE once at Start and again on every active-scene change. Each array is read
 * under the key "CardsRarity_" plus the rarity id, and the current array is passed along with it.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class RaritySpecs : IListItem<RarityIds>
{
    public int[] UpgradePrices;
    public int[] CardsRequiredForLevel;
    public int[] XpGainPercentage;
    public Color DarkColour;
    public Color MediumColour;
    public Color LightColour;
    public SoundIds ShowSoundId;
    public SoundIds AdditionalSoundId = SoundIds.SOUND_NONE;
    public float DelayOfTheSound;
    public SoundIds AdditionalDelayedSoundId = SoundIds.SOUND_NONE;
    /// <summary>
    /// An empty array gives 0, and any level past the end reuses the last price. For example,
    /// prices {100, 200} at level 5 return 200.
    /// </summary>
    public int getPriceAtLevel(int level)
    {
        if (UpgradePrices.Length == 0)
            return 0;
        if (level > UpgradePrices.Length - 1)
            return Mathf.CeilToInt(UpgradePrices[UpgradePrices.Length - 1]);
        return Mathf.CeilToInt(UpgradePrices[level]);
    }
    public int getXpGainAtLevel(int cardLevel)
    {
        if(XpGainPercentage.Length < 1)
            return 0;
        cardLevel = Mathf.Clamp(cardLevel, 0, XpGainPercentage.Length-1);
        // The base amount is the experience needed for the player's next level. With 1000 needed
        // and a 25 entry, the result is 1000 * 25 / 100 = 250, using integer division that
        // truncates.
        int xpToLevel = GameData.Instance.GetExperienceToLevel(GameData.Instance.getPlayerLevel() + 1, true, -1);
        return xpToLevel * XpGainPercentage[cardLevel] / 100;
    }

	public int getXpGain(int cardLevel)
	{
		return getXpGainAtLevel(cardLevel);
	}
	
    public int getRequiredTokensAtLevel(int level)
    {
        if (CardsRequiredForLevel.Length == 0)
            return 0;
        // Levels above the range use the last entry, so {5, 10} at level 9 gives 10.
        if (level > CardsRequiredForLevel.Length - 1)
            level = CardsRequiredForLevel.Length - 1;

        int result = 0;
        // A negative level leaves the result at 0 instead of indexing the array.
        if (level >= 0)
            result = CardsRequiredForLevel[level];

        return result;
    }

    public string getRarityString()
    {
        if (id == RarityIds.COMMON)
            return Localizer.Instance.getLocalizedText("RARITY_COMMON");
        else if (id == RarityIds.RARE)
            return Localizer.Instance.getLocalizedText("RARITY_RARE");
        else if(id == RarityIds.EPIC)
            return Localizer.Instance.getLocalizedText("RARITY_EPIC");
        else if (id == RarityIds.GALACTIC)
            return Localizer.Instance.getLocalizedText("RARITY_GALACTIC");

        // Any id other than the four listed gets an empty string.
        return string.Empty;
    }
}

public class RarityConfig : ListConfig<RaritySpecs, RarityIds>
{
	private void Start()
	{
		updateVariables();
		// The arrays are refreshed on each scene change, so values fetched later take effect after
		// the next scene switch.
		SceneManager.activeSceneChanged += updateVariables;
	}

	private void updateVariables()
	{
		foreach (RaritySpecs spec in specs)
		{
			spec.UpgradePrices = SWRVE.GetResourceAttributeArray("CardsRarity_" + spec.id, "UpgradePrices", spec.UpgradePrices);
			spec.CardsRequiredForLevel = SWRVE.GetResourceAttributeArray("CardsRarity_" + spec.id, "RequiredTokens", spec.CardsRequiredForLevel);
			spec.XpGainPercentage = SWRVE.GetResourceAttributeArray("CardsRarity_" + spec.id, "XpGainPercentage", spec.XpGainPercentage);
		}
	}

	private void updateVariables(Scene arg0, Scene arg1)
	{
		updateVariables();
	}
}
