/*
 * Turns a reward configuration string into a type, name and amount. The parts are split on spaces,
 * and an optional leading integer becomes the amount. The rest is matched, ignoring case, against
 * gem and coin words, then equipment ids. Anything else is a chest, and getChestFilename turns its
 * name into a resource path.
 */
using System;

// A reward given by a configuration string: "<amount> GEMS", "<amount> COINS", a gear skill id or a chest name
// (either optionally preceded by an amount).
public class CustomReward
{
    public RewardType rewardType;
    public string rewardName;
    public int amount;

    public CustomReward()
    {
        rewardType = RewardType.REWARD_NONE;
        rewardName = string.Empty;
        amount = 0;
    }

    /// <summary>
    /// A blank string keeps the defaults from this(): no type, an empty name and an amount of 0.
    /// </summary>
    public CustomReward(string rewardString) : this()
    {
        string[] parts = rewardString.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            return;
        }

        int nameIndex = 0;
        amount = 1;
        int parsedAmount;
        // A lone number stays the name: "5" is a chest named "5" with amount 1, while "5 GEMS"
        // gives 5 gems.
        if (parts.Length > 1 && int.TryParse(parts[0], out parsedAmount))
        {
            amount = parsedAmount;
            nameIndex = 1;
        }
        // This join collapses runs of spaces, so "2  big  chest" gives the name "big chest".
        rewardName = string.Join(" ", parts, nameIndex, parts.Length - nameIndex);

        string upperName = rewardName.ToUpper();
        if (upperName == "GEMS" || upperName == "HC")
        {
            rewardType = RewardType.REWARD_GEMS;
        }
        else if (upperName == "COINS" || upperName == "SC")
        {
            rewardType = RewardType.REWARD_COINS;
        }
        else if (Enum.IsDefined(typeof(EquipmentIds), upperName) && upperName != EquipmentIds.NONE.ToString())
        {
            rewardType = RewardType.REWARD_SKILL;
            // Only skill names are upper-cased; chest names keep their case for the resource path.
            rewardName = upperName;
        }
        else
        {
            rewardType = RewardType.REWARD_CHEST;
        }
    }

    public string getChestFilename()
    {
        return ChestsConfig.ChestsResourcePath + rewardName;
    }
}
