/*
 * A trophy config asset: the Ids for its text come from the asset name, and its state is read from
 * GameData as progress against TargetValueProgress, a claim flag and its tier's finished count.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewTrophy", menuName = "Config/Trophy")]
public class Trophy : ScriptableObject
{
    public string Id;
    public string DescriptionId;
    public int TargetValueProgress;
    public Sprite Icon;
    public TrophyTier Tier;
    public int AmountOfTrophiesToUnlock;
    [Tooltip("True means that this trophy will not be shown, unless already achieved by player")]
    public bool Legacy;
    [Tooltip("onlu for Daily tasks")]
    public bool isDailyTask;

    public List<TrophyCondition> Conditions;

    protected virtual void OnValidate()
    {
        initialize();
    }

    protected virtual void Awake()
    {
        initialize();
    }


    void initialize()
    {
        // Splits before each capital except the first, so an asset named KillEnemiesTen gives
        // KILL_ENEMIES_TEN and KILL_ENEMIES_TEN_DESC.
        string[] replaced = Regex.Split(name, "(?<!^)(?=[A-Z])");
        Id = string.Join("_", replaced).ToUpper();
        DescriptionId = Id + "_DESC";
    }

    public bool IsProgressCompleted()
    {
        int progress = GameData.Instance.GetTrophyProgress(this);
        return progress >= TargetValueProgress;
    }

    public bool IsFinished()
    {
        // True when progress is complete but the trophy no longer waits to be claimed, that is,
        // after ClaimTrophy.
        return IsProgressCompleted() && !IsReadyToClaim();        
    }

    public bool IsLocked()
    {
        int amount = 0;
        // With no tier the count stays 0, so the trophy is locked whenever
        // AmountOfTrophiesToUnlock is above 0.
        if (Tier != null)
            amount = GameData.Instance.FinishedTrophiesAmount[Tier];
        return amount < AmountOfTrophiesToUnlock;
    }

    public bool IsReadyToClaim()
    {
        return GameData.Instance.GetTrophiesData()[Id].ReadyToClaim;        
    }
}
