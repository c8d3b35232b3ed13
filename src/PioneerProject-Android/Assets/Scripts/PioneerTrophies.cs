/*
 * Gathers the trophy configuration into one asset: trophies grouped by category in single and list
 * fields, the three tiers, and per-skill collection rewards. On validate and on Awake it rebuilds
 * TrophiesDictionary by reflection, so lookups by trophy Id cover every assigned trophy field
 * without each one being listed by hand. The keys are the Ids each Trophy derives from its asset
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[CreateAssetMenu(fileName = "NewPioneerTrophies", menuName = "Config/PioneerTrophies")]
public class PioneerTrophies : ScriptableObject
{
    /// <summary>
    /// Filled by initialize and keyed by Trophy.Id; its own type matches neither reflection filter,
    /// so it is never scanned into itself.
    /// </summary>
    public Dictionary<string, Trophy> TrophiesDictionary = new Dictionary<string, Trophy>();

    [Space(8)]
    [Header("TROPHIES")]
    public List<Trophy> KillEnemiesTrophies;
    public List<Trophy> KillEliteEnemiesOnChapters12AndUpTrophies;
    public List<Trophy> KillXeldarTrophies;
    public List<Trophy> KillBossesTrophies;
    public List<Trophy> KillConcreteBossesTrophies;
    public List<Trophy> LevelUpItemsTrophies;
    public List<Trophy> LevelUpSkills;
    public List<Trophy> CollectSomethingTrophies;
    public List<Trophy> SpendSomethingTrophies;
    public List<Trophy> ReachPlanetTrophies;
    public List<Trophy> FinishChapterTrophies;
    public List<Trophy> AdvanceInEventsTrophies;
    public List<Trophy> PerfectBossFightsTrophies;
    public List<Trophy> BeFirstInHordeTrophies;
    public List<Trophy> AllStarsInChapterTrophies;
    public List<Trophy> GetArtifactsTrophies;
    public List<Trophy> GetArtifactsFromPlanetTypeTrophies;
    public List<Trophy> GetArtifactFromPlanetTrophies;
    public List<Trophy> IsBossFightTropies;
    public List<Trophy> EndPlanetTypeTrophies;
    public List<Trophy> DontOverheatTrophies;

    public Trophy FinishTutorial;
    public Trophy FinishEventFlawless;
    public Trophy SoManyKills;
    public Trophy DontLetRobotDie;
    public Trophy KillBossWithoutShooting;
    public Trophy ExchangeGemsForCoins;
    public Trophy ChangePlayerName;
    public Trophy FinishEveryLiveEvent;
    public Trophy ReviveTwice;
    public List<Trophy> ClaimCrystals;
    public List<Trophy> PlayEvent;
    public List<Trophy> GetTrophy;
    public List<Trophy> KillEnemiesSingleMissionA;
    public List<Trophy> KillEnemiesSingleMissionB;
    public List<Trophy> GatherCoinsSingleMissionA;
    public List<Trophy> GatherCoinsSingleMissionB;


    [Space(8)]
    [Header("TIERS")]
    public TrophyTier BronzeTier;
    public TrophyTier SilverTier;
    public TrophyTier GoldTier;

    [Space(8)]
    [Header("REWARDS")]
    public List<CollectionsReward> RewardsForCollection;


    protected virtual void OnValidate()
    {
        initialize();
    }

    protected virtual void Awake()
    {
        initialize();
    }

    void OnEnable()
    {     
    }

    
    void updateVariables()
    {
        for (int i = 0; i < RewardsForCollection.Count; i++)
        {
            // Replaces each reward amount with the remote resource value under TrophyRoomRewards
            // for the skill's Id, and keeps the current amount as the default when no value is
            // set.
            RewardsForCollection[i].amount = SWRVE.GetResourceAttribute<int>("TrophyRoomRewards", RewardsForCollection[i].skill.Id, RewardsForCollection[i].amount);
        }
    }


    /*
        Creates dictionary of all the trophies
        It assures the dictionary can be visible within Editor too
    */
    void initialize()
    {
        // Picks only public instance fields whose type is exactly Trophy or List<Trophy> and whose
        // value is non-null, so tier and reward fields are skipped and new trophy fields are
        // included automatically.
        List<FieldInfo> singles = typeof(PioneerTrophies).GetFields(BindingFlags.Public | BindingFlags.Instance)
                                         .Where(x => x.GetValue(this) != null && x.FieldType == typeof(Trophy))
                                         .ToList();

        List<FieldInfo> lists = typeof(PioneerTrophies).GetFields(BindingFlags.Public | BindingFlags.Instance)
                                         .Where(x => x.GetValue(this) != null && x.FieldType == typeof(List<Trophy>))
                                         .ToList();

        // Cleared first because OnValidate can run many times on the same asset. Add throws on a
        // repeated Id, so every trophy Id must be unique across all fields, and the same trophy
        // can't sit in two lists.
        TrophiesDictionary.Clear();
        for (int i = 0; i < singles.Count; i++) 
        {
            Trophy trophy = (Trophy)singles[i].GetValue(this);
            TrophiesDictionary.Add(trophy.Id, trophy);
        }       
        for (int i = 0; i < lists.Count; i++) 
        {
            List<Trophy> trophies = (List<Trophy>)lists[i].GetValue(this);

            // Each list element must be non-null, because its Id is read directly.
            for (int j = 0; j < trophies.Count; j++)
                TrophiesDictionary.Add(trophies[j].Id, trophies[j]);
        }              
    }

    public CollectionsReward GetRewardInformations(Skill skill)
    {
        // Returns the first reward whose skill equals the argument, or null when none matches.
        return RewardsForCollection.ToList().Find(x => x.skill.Equals(skill));
    }
}
