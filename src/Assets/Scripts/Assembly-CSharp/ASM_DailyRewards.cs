/*
 * Holds the daily reward configuration as a ScriptableObject: the reward entries, the chest
 * entries and the event calendars, all rebuilt from remote resource attributes by UpdateVariables.
 * Reward entries and calendars are parsed against a dictionary of DailyRewardType assets keyed by
 * ID, which GetDailyRewardTypeDict builds lazily from the serialized types list.
 * GetCurrentCalendar picks the calendar whose time window holds the player's timestamp and records
 * it in GameData, and GetCurrentCalendarDate turns that into a zero-based day index. Each
 * DailyRewardType subclass grants one kind of reward through GameData and then fires the one-shot
 * OnCollected callback, either at once or after a chest panel's continue button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Token: 0x02000016 RID: 22
[CreateAssetMenu(fileName = "DailyReward", menuName = "Config/DailyReward")]
[Serializable]
public class DailyRewards:ScriptableObject
{
    // Token: 0x0600019D RID: 413
    public static string GetCalendarDate(long inStartTime, int InDay = 0)
    {
        // The offset is InDay whole days of 86400 seconds each, so InDay 2 adds 172800 seconds to
        // the start time.
        DateTime dateTimeFromTimestamp = Utils.getDateTimeFromTimestamp(inStartTime + InDay * 86400);
        // Day and month are joined without zero padding, so 5 March gives "5.3" and 12 November
        // gives "12.11".
        return dateTimeFromTimestamp.Day + "." + dateTimeFromTimestamp.Month;
    }

    // Token: 0x0600019E RID: 414
    public Dictionary<string, DailyRewardType> GetDailyRewardTypeDict()
    {
        // The dictionary is filled only while it is empty, so later edits to the types list are
        // not seen until the dictionary is replaced, as UpdateVariables does. Two types sharing an
        // ID make Dictionary.Add throw an ArgumentException.
        if (dailyRewardsTypesDict.Count == 0)
        {
            for (int i = 0; i < dailyRewardsTypesList.Length; i++)
            {
                dailyRewardsTypesDict.Add(dailyRewardsTypesList[i].ID, dailyRewardsTypesList[i]);
            }
        }

        return dailyRewardsTypesDict;
    }

    // Token: 0x0600019F RID: 415
    public void UpdateVariables()
    {
        // A count of 0, which is also the default when the attribute is absent, leaves the
        // existing reward list untouched.
        int resourceAttribute = SWRVE.GetResourceAttribute("DailyRewards", "Count", 0);
        if (resourceAttribute > 0)
        {
            dailyRewardsList = new List<DailyReward>();
            for (int i = 0; i < resourceAttribute; i++)
            {
                // Keys run from "DailyReward_0" to "DailyReward_{count-1}". The index passed to
                // Deserialize is the number of entries accepted so far, not i, so if entry 1 fails
                // to parse, entry 2 is given index 1 and indexes stay contiguous.
                var resourceAttributeArray = SWRVE.GetResourceAttributeArray("DailyRewards", "DailyReward_" + i, new string[0]);
                DailyReward dailyReward = DailyReward.Deserialize(resourceAttributeArray, dailyRewardsList.Count, GetDailyRewardTypeDict());
                if (dailyReward != null)
                {
                    dailyRewardsList.Add(dailyReward);
                }
            }

            // The type dictionary is replaced with an empty one and then refilled by the next call
            // from the serialized types list.
            dailyRewardsTypesDict = new Dictionary<string, DailyRewardType>();
            GetDailyRewardTypeDict();
            // Validation runs only when the GameData singleton exists, through Unity's
            // object-to-bool conversion.
            if (GameData.Instance)
            {
                GameData.Instance.ValidateDailyRewards();
            }
        }

        // Chest entries follow the same count-then-indexed-key pattern, "ChestReward_0" and
        // onward. They need no type dictionary, and entries that fail to parse are dropped.
        resourceAttribute = SWRVE.GetResourceAttribute("DailyRewards", "ChestCount", 0);
        if (resourceAttribute > 0)
        {
            chestRewardsList = new List<DailyRewardChest>();
            for (int i = 0; i < resourceAttribute; i++)
            {
                var resourceAttributeArray2 = SWRVE.GetResourceAttributeArray("DailyRewards", "ChestReward_" + i, new string[0]);
                DailyRewardChest dailyRewardChest = DailyRewardChest.Deserialize(resourceAttributeArray2);
                if (dailyRewardChest != null)
                {
                    chestRewardsList.Add(dailyRewardChest);
                }
            }
        }

        // A count of 0 keeps the previous calendars. A positive count rebuilds both the list and
        // the name lookup from scratch.
        resourceAttribute = SWRVE.GetResourceAttribute("DailyRewardsCalendar", "Count", 0);
        if (resourceAttribute > 0)
        {
            dailyCalendarList = new List<DailyRewardCalendar>();
            dailyCalendarDict = new Dictionary<string, DailyRewardCalendar>();
            for (int i = 0; i < resourceAttribute; i++)
            {
                var resourceAttributeArray3 = SWRVE.GetResourceAttributeArray("DailyRewardsCalendar", "DailyCalendar_" + i, new string[0]);
                DailyRewardCalendar dailyRewardCalendar = DailyRewardCalendar.Deserialize(resourceAttributeArray3, GetDailyRewardTypeDict());
                if (dailyRewardCalendar != null)
                {
                    dailyCalendarList.Add(dailyRewardCalendar);
                    // Calendar names must be unique. A repeated name makes Dictionary.Add throw,
                    // which stops loading of every later calendar.
                    dailyCalendarDict.Add(dailyRewardCalendar.calendarName, dailyRewardCalendar);
                }
            }
        }
    }

    // Token: 0x060001A3 RID: 419
    public DailyRewardCalendar GetCurrentCalendar()
    {
        // Calendars are checked in list order, and the first whose showTime to endTime window
        // holds the player timestamp wins. Both ends are inclusive. Returns null when no window
        // matches.
        long playerTimestamp = Utils.getPlayerTimestamp();
        for (int i = 0; i < dailyCalendarList.Count; i++)
        {
            if (dailyCalendarList[i].showTime <= playerTimestamp && dailyCalendarList[i].endTime >= playerTimestamp)
            {
                // Each successful lookup also writes the calendar's name into GameData, so calling
                // this method has a side effect even when it is used only to read.
                GameData.Instance.SetLastCollectedCalendar(dailyCalendarList[i].calendarName);
                return dailyCalendarList[i];
            }
        }

        return null;
    }

    // Token: 0x060001A7 RID: 423
    public static int GetCurrentCalendarDate()
    {
        // GetCurrentCalendar is called for its result here, which also records the calendar as
        // last collected.
        DailyRewardCalendar currentCalendar = GameData.Instance.dailyRewardsDatabase.GetCurrentCalendar();
        if (currentCalendar == null)
        {
            return -1;
        }

        // A calendar can be visible before it starts, since showTime can precede startTime. In
        // that gap, and when there is no calendar, the method returns -1.
        if (Utils.getPlayerTimestamp() >= currentCalendar.startTime)
        {
            // Elapsed whole days are truncated toward zero. For example, 129600 seconds after
            // startTime gives TotalDays 1.5 and returns 1, the second calendar day.
            return (int)TimeSpan.FromSeconds(Utils.getPlayerTimestamp() - currentCalendar.startTime).TotalDays;
        }

        return -1;
    }

    // Token: 0x0400019F RID: 415
    public List<DailyReward> dailyRewardsList;

    // Token: 0x040001A0 RID: 416
    public DailyRewardType[] dailyRewardsTypesList;

    // Token: 0x040001A1 RID: 417
    private Dictionary<string, DailyRewardType> dailyRewardsTypesDict;

    // Token: 0x040001A2 RID: 418
    public List<DailyRewardChest> chestRewardsList;

    // Token: 0x040001A3 RID: 419
    public List<TokenCurrencyChest> chests;

    // Token: 0x040001A4 RID: 420
    public List<DailyRewardCalendar> dailyCalendarList;

    // Token: 0x040001A5 RID: 421
    private Dictionary<string, DailyRewardCalendar> dailyCalendarDict;

    // Token: 0x0600019C RID: 412
    public DailyRewards()
    {
        // The constructor provides empty collections so the lazy dictionary check and the list
        // adds never start on null. The calendar list and dictionary are not created here, so they
        // come from serialized data or UpdateVariables.
        dailyRewardsList = new List<DailyReward>();
        dailyRewardsTypesDict = new Dictionary<string, DailyRewardType>();
        chestRewardsList = new List<DailyRewardChest>();
    }
}

// Token: 0x02000009 RID: 9
[Serializable]
public abstract class DailyRewardType : ScriptableObject
{
    // Token: 0x0400001E RID: 30
    public string ID;

    // Token: 0x0400001F RID: 31
    public Action OnCollected;

    // Token: 0x0600000E RID: 14
    public virtual Color GetColor()
    {
        // The default is all-zero Color with alpha 0. DailyRewardTile treats alpha 0 as "no tint"
        // and falls back to white.
        return default(Color);
    }

    // Token: 0x0600000F RID: 15
    public virtual bool IsSkillUnlocked(string inReward)
    {
        // Reward types that are not skill-based report the reward as already unlocked.
        return true;
    }

    // Token: 0x06000010 RID: 16
    public virtual Skill GetSkill(string inReward)
    {
        // Only skill-based reward types return a Skill. Every other type returns null.
        return null;
    }

    // Token: 0x06000011 RID: 17
    public abstract Sprite GetIcon(string inReward);

    // Token: 0x06000012 RID: 18
    public abstract string GetName(string inReward);

    // Token: 0x06000013 RID: 19
    public abstract void Collect(string inReward, int inAmount, int inMultiplier, DailyRewardContent rewardPanel);

    // Token: 0x06000014 RID: 20
    public abstract bool CheckIsValidReward(string inReward);

    // Token: 0x06000015 RID: 21
    protected void Collected()
    {
        // The callback is cleared after it runs, so each subscription fires for at most one
        // collection and must be registered again for the next.
        if (OnCollected != null)
        {
            OnCollected();
            OnCollected = null;
        }
    }

    // Token: 0x06000016 RID: 22
    protected void CollectSkill(string inReward, int inAmount, DailyRewardContent rewardPanel)
    {
        // The skill is looked up with the dictionary indexer, which throws for an unknown ID. The
        // skill types' CheckIsValidReward rejects such IDs when the reward is parsed.
        GameData.Instance.addTokens(inReward, inAmount);
        rewardPanel.ShowCollectionReward(GameData.Instance.getSkills().SkillsDictionary[inReward], "+" + inAmount);
        // The lock check runs after the tokens are added, so a skill that is still locked once its
        // tokens are granted gets recorded as bought.
        if (GameData.Instance.getSkills().SkillsDictionary[inReward].IsLocked())
        {
            GameData.Instance.AddBoughtSkillId(inReward);
        }

        Collected();
    }

    // Token: 0x06000017 RID: 23
    protected bool CheckIsSkillUnlocked(string inReward)
    {
        return !GameData.Instance.getSkills().SkillsDictionary[inReward].IsLocked();
    }

    // Token: 0x06000018 RID: 24
    public virtual bool CanGetTokens(string inReward)
    {
        // By default a reward is treated as always able to give tokens. Skill-based types override
        // this with CheckCanGetTokens.
        return true;
    }

    // Token: 0x06000019 RID: 25
    protected bool CheckCanGetTokens(string inReward)
    {
        return !GameData.Instance.getSkills().SkillsDictionary[inReward].AreAllTokensFound();
    }
}

// Token: 0x0200000B RID: 11
[CreateAssetMenu(fileName = "DailyReward", menuName = "Config/DailyRewardType/DailyCards")]
[Serializable]
public class DailyRewardTypeCards : DailyRewardType
{
    // Token: 0x06000024 RID: 36
    public override Color GetColor()
    {
        return color;
    }

    // Token: 0x06000025 RID: 37
    public override Sprite GetIcon(string inReward)
    {
        return icon;
    }

    // Token: 0x06000027 RID: 39
    public override void Collect(string inReward, int inAmount, int inMultiplier, DailyRewardContent rewardPanel)
    {
        ShopManager instance = ShopManager.Instance;
        if (instance != null && instance.ChestOpeningPanel != null)
        {
            // The chest asset itself is changed. Its first scaling entry's total is set to amount
            // times multiplier (10 × 2 gives 20), and its coin cost is multiplied after the
            // original cost is saved.
            chestToken.RewardsScalling[0].TotalTokenAmount = inAmount * inMultiplier;
            origCoinsCost = chestToken.CoinsCost;
            chestToken.CoinsCost = chestToken.CoinsCost * inMultiplier;
            chestToken.isNotShowingChest = true;
            ShopManager.Instance.ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>
            {
                chestToken
            };
            if (ShopManager.Instance.ChestOpeningPanel.gameObject != null)
            {
                ShopManager.Instance.ChestOpeningPanel.gameObject.SetActive(true);
                // Both restoring the coin cost and firing Collected wait for the chest panel's
                // continue button. If the shop manager or its panel is missing, neither runs.
                ShopManager.Instance.ChestOpeningPanel.ContinueButtonAction = delegate
                {
                    chestToken.CoinsCost = origCoinsCost;
                    Collected();
                };
            }
        }
    }

    // Token: 0x06000028 RID: 40
    public override bool CheckIsValidReward(string inReward)
    {
        return true;
    }

    // Token: 0x06000029 RID: 41
    public override string GetName(string inReward)
    {
        return Localizer.text(inReward);
    }

    // Token: 0x04000025 RID: 37
    public Sprite icon;

    // Token: 0x04000026 RID: 38
    public TokenCurrencyChest chestToken;

    // Token: 0x04000027 RID: 39
    public Color color;

    /// <summary>
    /// Holds the unmultiplied chest coin cost between Collect and the continue-button callback that
    /// restores it.
    /// </summary>
    private int origCoinsCost;
}

// Token: 0x0200000C RID: 12
[CreateAssetMenu(fileName = "DailyReward", menuName = "Config/DailyRewardType/DailyCoins")]
[Serializable]
public class DailyRewardTypeCoins : DailyRewardType
{
    // Token: 0x0600002B RID: 43
    public override Sprite GetIcon(string inReward)
    {
        return icon;
    }

    // Token: 0x0600002C RID: 44
    public override string GetName(string inReward)
    {
        return Localizer.text("COINS");
    }

    // Token: 0x0600002D RID: 45
    public override void Collect(string inReward, int inAmount, int inMultiplier, DailyRewardContent rewardPanel)
    {
        // The granted amount is amount times multiplier, so 50 coins with a multiplier of 3 adds
        // 150.
        GameData.Instance.addCoins(inAmount * inMultiplier, "DailyReward", true);
        Collected();
    }

    // Token: 0x0600002E RID: 46
    public override bool CheckIsValidReward(string inReward)
    {
        return true;
    }

    // Token: 0x04000028 RID: 40
    public Sprite icon;
}

// Token: 0x0200000D RID: 13
[CreateAssetMenu(fileName = "DailyReward", menuName = "Config/DailyRewardType/DailyCrystal")]
[Serializable]
public class DailyRewardTypeCrystal : DailyRewardType
{
    // Token: 0x06000030 RID: 48
    public override Sprite GetIcon(string inReward)
    {
        return icon;
    }

    // Token: 0x06000031 RID: 49
    public override void Collect(string inReward, int inAmount, int inMultiplier, DailyRewardContent rewardPanel)
    {
        // Crystals are granted right away as amount times multiplier, and Collected fires right
        // after.
        GameData.Instance.addCrystals(inAmount * inMultiplier, "DailyReward");
        Collected();
    }

    // Token: 0x06000032 RID: 50
    public override bool CheckIsValidReward(string inReward)
    {
        return true;
    }

    // Token: 0x06000033 RID: 51
    public override string GetName(string inReward)
    {
        return Localizer.text("CRYSTALS");
    }

    // Token: 0x04000029 RID: 41
    public Sprite icon;
}

// Token: 0x0200000E RID: 14
[CreateAssetMenu(fileName = "DailyReward", menuName = "Config/DailyRewardType/DailyGear")]
[Serializable]
public class DailyRewardTypeGear : DailyRewardType
{
    // Token: 0x06000035 RID: 53
    public override Skill GetSkill(string inReward)
    {
        return GameData.Instance.getSkills().SkillsDictionary[inReward];
    }

    // Token: 0x06000036 RID: 54
    public override Sprite GetIcon(string inReward)
    {
        return GameData.Instance.getSkills().SkillsDictionary[inReward].Icon;
    }

    // Token: 0x06000037 RID: 55
    public override void Collect(string inReward, int inAmount, int inMultiplier, DailyRewardContent rewardPanel)
    {
        // The amount is multiplied before CollectSkill, so the reward panel shows the multiplied
        // total after the "+".
        CollectSkill(inReward, inAmount * inMultiplier, rewardPanel);
    }

    // Token: 0x06000038 RID: 56
    public override bool CheckIsValidReward(string inReward)
    {
        // Only a skill ID present in the skills dictionary is accepted. This protects the indexer
        // lookups in GetSkill, GetIcon, GetName and CollectSkill.
        return GameData.Instance.getSkills().SkillsDictionary.ContainsKey(inReward);
    }

    // Token: 0x06000039 RID: 57
    public override string GetName(string inReward)
    {
        return Localizer.text(GameData.Instance.getSkills().SkillsDictionary[inReward].GetName());
    }

    // Token: 0x0600003A RID: 58
    public override bool IsSkillUnlocked(string inReward)
    {
        return CheckIsSkillUnlocked(inReward);
    }

    // Token: 0x0600003B RID: 59
    public override bool CanGetTokens(string inReward)
    {
        return CheckCanGetTokens(inReward);
    }
}

// Token: 0x0200000F RID: 15
[CreateAssetMenu(fileName = "DailyReward", menuName = "Config/DailyRewardType/DailyGems")]
[Serializable]
public class DailyRewardTypeGems : DailyRewardType
{
    // Token: 0x0600003D RID: 61
    public override Sprite GetIcon(string inReward)
    {
        return icon;
    }

    // Token: 0x0600003E RID: 62
    public override void Collect(string inReward, int inAmount, int inMultiplier, DailyRewardContent rewardPanel)
    {
        // Gems are granted right away as amount times multiplier, and Collected fires right after.
        GameData.Instance.addGems(inAmount * inMultiplier, "DailyReward", true);
        Collected();
    }

    // Token: 0x0600003F RID: 63
    public override bool CheckIsValidReward(string inReward)
    {
        return true;
    }

    // Token: 0x06000040 RID: 64
    public override string GetName(string inReward)
    {
        return Localizer.text("GEMS");
    }

    // Token: 0x0400002A RID: 42
    public Sprite icon;
}

// Token: 0x02000010 RID: 16
[CreateAssetMenu(fileName = "DailyReward", menuName = "Config/DailyRewardType/DailySkill")]
[Serializable]
public class DailyRewardTypeSkill : DailyRewardType
{
    // Token: 0x06000042 RID: 66
    public override Skill GetSkill(string inReward)
    {
        return GameData.Instance.getSkills().SkillsDictionary[inReward];
    }

    // Token: 0x06000043 RID: 67
    public override Sprite GetIcon(string inReward)
    {
        return GameData.Instance.getSkills().SkillsDictionary[inReward].Icon;
    }

    // Token: 0x06000044 RID: 68
    public override void Collect(string inReward, int inAmount, int inMultiplier, DailyRewardContent rewardPanel)
    {
        // This uses the same shared skill grant as the gear type: tokens are added, the skill is
        // marked bought if still locked, and Collected fires.
        CollectSkill(inReward, inAmount * inMultiplier, rewardPanel);
    }

    // Token: 0x06000045 RID: 69
    public override bool CheckIsValidReward(string inReward)
    {
        return GameData.Instance.getSkills().SkillsDictionary.ContainsKey(inReward);
    }

    // Token: 0x06000046 RID: 70
    public override string GetName(string inReward)
    {
        return Localizer.text(GameData.Instance.getSkills().SkillsDictionary[inReward].GetName());
    }

    // Token: 0x06000047 RID: 71
    public override bool IsSkillUnlocked(string inReward)
    {
        return CheckIsSkillUnlocked(inReward);
    }

    // Token: 0x06000048 RID: 72
    public override bool CanGetTokens(string inReward)
    {
        return CheckCanGetTokens(inReward);
    }
}

// Token: 0x02000011 RID: 17
[CreateAssetMenu(fileName = "DailyReward", menuName = "Config/DailyRewardType/DailyWeapon")]
[Serializable]
public class DailyRewardTypeWeapon : DailyRewardType
{
    // Token: 0x0600004A RID: 74
    public override Skill GetSkill(string inReward)
    {
        return GameData.Instance.getSkills().SkillsDictionary[inReward];
    }

    // Token: 0x0600004B RID: 75
    public override Sprite GetIcon(string inReward)
    {
        return GameData.Instance.getSkills().SkillsDictionary[inReward].Icon;
    }

    // Token: 0x0600004C RID: 76
    public override void Collect(string inReward, int inAmount, int inMultiplier, DailyRewardContent rewardPanel)
    {
        // Weapons are granted through the same skill path, so a weapon ID must be a key of the
        // skills dictionary.
        CollectSkill(inReward, inAmount * inMultiplier, rewardPanel);
    }

    // Token: 0x0600004D RID: 77
    public override bool CheckIsValidReward(string inReward)
    {
        return GameData.Instance.getSkills().SkillsDictionary.ContainsKey(inReward);
    }

    // Token: 0x0600004E RID: 78
    public override string GetName(string inReward)
    {
        return Localizer.text(GameData.Instance.getSkills().SkillsDictionary[inReward].GetName());
    }

    // Token: 0x06000050 RID: 80
    public override bool IsSkillUnlocked(string inReward)
    {
        return CheckIsSkillUnlocked(inReward);
    }

    // Token: 0x06000051 RID: 81
    public override bool CanGetTokens(string inReward)
    {
        return CheckCanGetTokens(inReward);
    }
}
