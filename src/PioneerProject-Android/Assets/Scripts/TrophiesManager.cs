/*
 * Static helpers that drive trophy progress and reporting. Game code reports progress through the
 * Set and Add methods. These filter by conditions and daily-task state, store capped progress that
 * only rises in GameData, and on completion flag the trophy ready to claim, queue a notification,
 * send an analytics event, bump a shared Redis count and raise TrophyCompleted. ClaimTrophy then
 * clears the flag and raises the tier's finished count. The Redis counts are read back on a
 * throttle to give the share of players who own each trophy.
 */
using Swim.Social;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class TrophiesManager
{
    /// <summary>
    /// Passed to the social SDK as the Redis target; the TROPHIES hash holds one field per trophy
    /// Id, counting the players who completed it.
    /// </summary>
    private const int TROPHIES_REDIS_ID = 1;
    private const string TROPHIES_HASHSET_ID = "TROPHIES";
    private static DebugTrophyRoomDisplay debugTrophyDisplay;

    public static Action<Trophy> TrophyCompleted;
    public static Action<Trophy> TrophyClaimed;

    /// <summary>
    /// Applies the same absolute value to each trophy, with conditions checked per trophy so only
    /// matching trophies move; conditionsMandatory stays false here.
    /// </summary>
    public static void SetListTrophyProgress(List<Trophy> trophies, int progress, Dictionary<string, string> conditions = null)
    {
        for (int i = 0; i < trophies.Count; i++)
            SetTrophyProgress(trophies[i], progress, conditions);
    }

    public static void AddListTrophyProgress(List<Trophy> trophies, int progress = 1,
                                             Dictionary<string, string> conditions = null,
                                             bool conditionsMandatory = false)
    {
        for (int i = 0; i < trophies.Count; i++)
            AddTrophyProgress(trophies[i], progress, conditions, conditionsMandatory);
    }

    public static void SetTrophyProgress(Trophy trophy, int progress, Dictionary<string, string> conditions = null, bool conditionsMandatory = false)
    {
        if (trophy == null || !checkConditions(trophy, conditions, conditionsMandatory))
            return;

        // A daily task's trophy only counts while its task runs
        if (trophy.isDailyTask && !GameData.Instance.IsTrophyDailyTaskActive(trophy.Id))
            return;

        // Capped at the target and stored only when higher than the saved value, so progress never
        // decreases. Example: with target 10, saved 7 and progress 15, the value 10 is stored and
        // completes the trophy. Any later call then returns here, so the completion block runs
        // once.
        int newProgress = Mathf.Min(progress, trophy.TargetValueProgress);
        if (newProgress <= GetPlayerTrophyProgress(trophy))
            return;

        GameData.Instance.SetTrophyProgress(trophy, newProgress);

        if (trophy.IsProgressCompleted())
        {
            // The notification queue feeds TrophyNotificationsManager, which shows its entries and
            // removes them one by one.
            GameData.Instance.GetTrophiesData()[trophy.Id].ReadyToClaim = true;
            GameData.Instance.GetTrophiesNotificationsQueue().Add(trophy.Id);
            // Daily tasks are left out of the shared player counts.
            if (!trophy.isDailyTask)
                saveTrophyCompletionRedis(trophy.Id);
            SendEventGained(trophy.Id, trophy.Tier != null ? trophy.Tier.NameId : string.Empty);
            TrophyCompleted?.Invoke(trophy);
        }
    }

    /// <summary>
    /// A condition fails only when the caller gives a value for one of the trophy's condition names
    /// and that value differs by ordinal, case-sensitive comparison; omitted names and extra caller
    /// keys are ignored. Example: a trophy with ITEM=COINS fails for {ITEM: GEMS} and passes for
    /// {ISBOSSFIGHT: TRUE}.
    /// </summary>
    static bool checkConditions(Trophy trophy, Dictionary<string, string> conditions, bool conditionsMandatory = false)
    {
        // A null dictionary passes unless the caller made conditions mandatory; an empty
        // dictionary always passes.
        if (conditions == null)
            return !conditionsMandatory;

        for (int i = 0; i < trophy.Conditions.Count; i++)
        {
            string conditionName = trophy.Conditions[i].ConditionName;
            string conditionValue = trophy.Conditions[i].ConditionValue;
            if (conditions.ContainsKey(conditionName) && !conditions[conditionName].Equals(conditionValue))
                return false;
        }

        return true;
    }

    public static void ClaimTrophy(Trophy trophy)
    {
        GameData.Instance.GetTrophiesData()[trophy.Id].ReadyToClaim = false;

        if (!trophy.isDailyTask)
            GameData.Instance.FinishedTrophiesAmount[trophy.Tier] += 1;
        SendEventClaimedReward(trophy.Id, trophy.Tier != null ? trophy.Tier.NameId : string.Empty);
        TrophyClaimed?.Invoke(trophy);        
    }

    public static void AddTrophyProgress(Trophy trophy, int progress,
                                         Dictionary<string, string> conditions = null,
                                         bool conditionsMandatory = false)
    {
        // The delta is added on top of saved progress and then capped by SetTrophyProgress; for
        // example, saved 3 plus 2 stores 5.
        int currentProgress = GetPlayerTrophyProgress(trophy);
        SetTrophyProgress(trophy, currentProgress + progress, conditions, conditionsMandatory);
    }

    public static void SetTrophyProgressToCompleted(List<Trophy> trophy)
	{
        for (int i = 0; i < trophy.Count; i++)
		{
            // Passing the target completes every trophy not yet complete, still subject to the
            // condition and daily-task checks.
            SetTrophyProgress(trophy[i], trophy[i].TargetValueProgress );
        }        
    }

    public static void SetTrophyProgressToCompleted(Trophy trophy)
    {
        SetTrophyProgress(trophy, trophy.TargetValueProgress);
    }

    public static int GetPlayerTrophyProgress(Trophy trophy)
    {
        return GameData.Instance.GetTrophyProgress(trophy);
    }

    /*
        This function is responsible for distributing trophies
        for players that do not have them registered yet. It is
        necessary because during FinishTutorial release I didn't
        save the trophy progress of the original trophies. So users
        that already had payed for these trophies don't have them anymore.
        We must use this function to give them all the trophies that they
        had acquired before FinishTutorialUpdate.
    */
    public static void RetroactivelyActivateTrophies()
    {
        PioneerTrophies allTrophies = GameData.Instance.getTrophies();
        PioneerSkills skills = GameData.Instance.getSkills();

        // Zeroing the last-request time makes the next UpdateTrophiesSuccessfulPlayersAmounts call
        // pass its interval check and refetch the counts.
        GameData.Instance.SetLastTrophiesRedisRequestTimestamp(0);

        // Collect trophies
        int coins = GameData.Instance.getCoins();
        int gems = GameData.Instance.getGems();
        int crystals = GameData.Instance.getCrystals();
        int stars = GameData.Instance.getStarsCount();
        // The +2 matches the offset CreateTrophyPayload reports as topMission for reach-planet
        // trophies.
        int highestCompletedLevel = GameData.Instance.getHighestCompletedLevel() + 2;
        int liveEventRank = GameData.Instance.getPlayerRankLevel();

        // Each call's condition set limits the total to CollectSomething trophies whose ITEM (and
        // ISBOSSFIGHT) conditions match. A trophy with no such conditions takes every value and
        // keeps the highest.
        SetListTrophyProgress(allTrophies.CollectSomethingTrophies, coins, new Dictionary<string, string>() { { "ITEM", "COINS" } });
        SetListTrophyProgress(allTrophies.CollectSomethingTrophies, gems, new Dictionary<string, string>() { { "ITEM", "GEMS" }});
        SetListTrophyProgress(allTrophies.CollectSomethingTrophies, crystals, new Dictionary<string, string>() { { "ITEM", "CRYSTALS" }});
        SetListTrophyProgress(allTrophies.CollectSomethingTrophies, GameData.Instance.getNumberOfStarsFromBossFights(), new Dictionary<string, string>() { { "ITEM", "STARS" }, { "ISBOSSFIGHT", "TRUE" }});

        SetListTrophyProgress(allTrophies.ReachPlanetTrophies, highestCompletedLevel);
        SetListTrophyProgress(allTrophies.PerfectBossFightsTrophies, GameData.Instance.getNumberOfBossMissionsWithThreeStars());
        SetListTrophyProgress(allTrophies.AdvanceInEventsTrophies, liveEventRank);


        // Trophies with only one tier
        if (GameData.Instance.isTutorialCompleted())
            SetTrophyProgressToCompleted(allTrophies.FinishTutorial);

        // Presented skills
        List<string> skillsWithTrophies = new List<string>()
        {
            "TESLA_GUN",
            "HEALTH_PACK",
            "GRENADE",
        };

        for (int i = 0; i < skillsWithTrophies.Count; i++)
        {
            Skill skill = skills.SkillsDictionary[skillsWithTrophies[i]];
            bool skillIsLocked = skill.IsLocked();
            // Progress is the stored level plus one, and a locked skill gives no progress; the ID
            // condition limits each call to that skill's LevelUpItems trophies.
            int skillLevel = GameData.Instance.getSkillLevel(skillsWithTrophies[i]) + 1;

            if (!skillIsLocked)
                SetListTrophyProgress(allTrophies.LevelUpItemsTrophies, skillLevel, new Dictionary<string, string>() { { "ID", skill.Id } });
        }
    }

    static void SendEventGained(string trophyid, string tierId)
    {
        SWRVE.EventBuilder payload = CreateTrophyPayload(trophyid, tierId);
        SWRVE.SendEvent("player.gainedTrophy", payload);
    }

    static void SendEventClaimedReward(string trophyid, string tierId)
    {
        SWRVE.EventBuilder payload = CreateTrophyPayload(trophyid, tierId);
        SWRVE.SendEvent("trophyRoom.claimedReward", payload);
    }

    /// <summary>
    /// Builds the shared analytics payload from the trophy Id, the tier name Id (empty without a
    /// tier), the player level and a topMission value.
    /// </summary>
    static SWRVE.EventBuilder CreateTrophyPayload(string trophyid, string tierId)
    {
        SWRVE.EventBuilder payload = new SWRVE.EventBuilder();
        payload.AddParam("id", trophyid);
        payload.AddParam("groupTrohpy", tierId);
        payload.AddParam("playerLevel", GameData.Instance.getPlayerLevel());

        // Reach-planet trophies report the highest completed level + 2 and others + 1; for
        // example, a highest level of 8 gives 10 or 9.
        int missionFactor = 1;
        if (GameData.Instance.getTrophies().ReachPlanetTrophies.Exists(x => x.Id.Equals(trophyid)))
            missionFactor = 2;

        payload.AddParam("topMission", GameData.Instance.getHighestCompletedLevel() + missionFactor);

        return payload;
    }

    public static void DebugListTrophyProgress(string args)
    {
        PioneerTrophies trophies = GameData.Instance.getTrophies();
        List<string> trophyIds = trophies.TrophiesDictionary.Keys.ToList();
        
        StringBuilder builder = new StringBuilder();

        // Rows are numbered from 1 in TrophiesDictionary key order, the numbering
        // DebugSetTrophyProgress takes: index padded to 4, Id to 40, progress/target with the
        // target padded to 10, then the shared player count.
        for (int i = 0; i < trophyIds.Count; i++)
        {
            Trophy trophy = trophies.TrophiesDictionary[trophyIds[i]];
            builder.Append(string.Format("{0,-4}", i + 1));
            builder.Append(" ");
            builder.Append(string.Format("{0,-40}", trophy.Id));
            builder.Append(" ");
            builder.Append(GameData.Instance.GetTrophyProgress(trophy));
            builder.Append("/");
            builder.Append(string.Format("{0,-10}",trophy.TargetValueProgress));
            builder.Append(GameData.Instance.GetTrophiesData()[trophy.Id].SuccessfulPlayersAmount + " PLAYERS");
            builder.AppendLine();
        }
     
        // An argument of 0 removes the debug display component; any other value adds it once.
        if (args.Equals("0"))
        {
            if (debugTrophyDisplay != null)
                UnityEngine.Object.Destroy(debugTrophyDisplay);
        }
        else
        {
            if (debugTrophyDisplay == null)
                debugTrophyDisplay = GameData.Instance.gameObject.AddComponent<DebugTrophyRoomDisplay>();
        }
    }

    public static void DebugSetAllTrophiesProgress(string param)
    {
        // Every trophy goes through SetTrophyProgress, so the value is capped and can't lower
        // progress; the player data is saved afterwards.
        int progress = Int32.Parse(param);

        PioneerTrophies allTrophies = GameData.Instance.getTrophies();
        List<string> trophyIds = allTrophies.TrophiesDictionary.Keys.ToList();
        for (int i = 0; i < trophyIds.Count; i++)
            SetTrophyProgress(allTrophies.TrophiesDictionary[trophyIds[i]], progress);

        GameData.Instance.savePlayerData();
    }

    public static void DebugSetTrophyProgress(string param)
    {
        // Expects two space-separated integers, a 1-based row index and a progress value; for
        // example, "3 50" sets the third trophy to 50.
        string[] parsed = param.Split(" "[0]);

        if(parsed.Length != 2)
            return;

        int trophyIndex = Int32.Parse(parsed[0]);
        int trophyProgress = Int32.Parse(parsed[1]);

        PioneerTrophies allTrophies = GameData.Instance.getTrophies();
        List<string> trophyIds = allTrophies.TrophiesDictionary.Keys.ToList();
        string trophyName = trophyIds[trophyIndex - 1];
        Trophy trophyToComplete = allTrophies.TrophiesDictionary[trophyName];
        SetTrophyProgress(trophyToComplete, trophyProgress);

        GameData.Instance.savePlayerData();
    }

    public static void DebugResetTrophiesRedis()
    {
        // Deletes the whole TROPHIES hash, which clears the shared counts for all players.
        callRedisCommand("DEL");
    }

    public static void UpdateTrophiesSuccessfulPlayersAmounts()
    {
        long lastRedisTimestamp = GameData.Instance.GetLastTrophiesRedisRequestTimestamp();
        long currentTimestamp = Utils.getSystemTimestamp();
        long timestampDiff = currentTimestamp - lastRedisTimestamp;
        // The interval is read remotely with 600 as the default. HGETALL runs only when more than
        // that has passed since the last parsed reply, in the units of Utils.getSystemTimestamp.
        long timestampLimit = SWRVE.GetResourceAttribute<int>("SWIM", "RedisTrophiesRequestsInterval", 600);

        if (timestampDiff > timestampLimit)
            callRedisCommand("HGETALL", parseRedisGetAllResponse);

        
        CrashlyticsHelper.Log("Redis command HGETALL called");
        CrashlyticsHelper.SetKeyValue("RedisUsed", true);
    }

    public static float GetPercentageOfPlayersThatHaveTrophy(string trophyId)
    {
        // The FinishTutorial count is used as the total number of players. Example: 30 owners and
        // 120 tutorial finishers give 25. The result is clamped to 0–100, and 0 is returned when
        // the total is 0.
        float playersWithTrophy = GameData.Instance.GetTrophiesData()[trophyId].SuccessfulPlayersAmount;

        Trophy tutorialTrophy = GameData.Instance.getTrophies().FinishTutorial;
        float totalOfPlayers = GameData.Instance.GetTrophiesData()[tutorialTrophy.Id].SuccessfulPlayersAmount;

        if (totalOfPlayers <= 0)
            return 0;

        return Mathf.Clamp(playersWithTrophy * 100 / totalOfPlayers, 0, 100);
    }


    private static void saveTrophyCompletionRedis(string trophyId, Action<string> successAction = null)
    {
        // The local count is bumped at once rather than after the reply.
        callRedisCommand("HINCRBY", successAction, trophyId, "1");
        Dictionary<string, SavedTrophyData> trophies = GameData.Instance.GetTrophiesData();
        trophies[trophyId].SuccessfulPlayersAmount++;
        CrashlyticsHelper.Log("Redis command HINCRBY called");
        CrashlyticsHelper.SetKeyValue("RedisUsed", true);
    }

    private static void parseRedisGetAllResponse(string response)
    {
        // Drops the first and last characters, then splits on commas into Id=count pairs; for
        // example, "{A=3, B=5}" gives A=3 and " B=5", whose Id trims to B.
        string[] parsedResult = response.Substring(1, response.Length - 2).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        Dictionary<string, SavedTrophyData> trophies = GameData.Instance.GetTrophiesData();
        // Counts are zeroed before parsing so trophies absent from the reply read 0; Ids in the
        // reply but not in local data are ignored.
        List<string> trophyIds = trophies.Keys.ToList();

        // Resetting all values to zero
        for (int i = 0; i < trophyIds.Count; i++) 
            trophies[trophyIds[i]].SuccessfulPlayersAmount = 0;

        // Parsing the recent values from redis
        for (int i = 0; i < parsedResult.Length; i++)
        {
            string[] resultPair = parsedResult[i].Split('=');
            string trophyId = resultPair[0].Trim();
            int trophyAmount = Int32.Parse(resultPair[1]);

            if (trophies.ContainsKey(trophyId))
                trophies[trophyId].SuccessfulPlayersAmount = trophyAmount;
        }

        // Stamped only after a full parse, which restarts the throttle interval.
        GameData.Instance.SetLastTrophiesRedisRequestTimestamp(Utils.getSystemTimestamp());
    }

    private static void callRedisCommand(string command, Action<string> successAction = null, params string[] arguments)
    {
        // Coroutines need a MonoBehaviour host, so the static class uses the GameData instance;
        // this returns before the command finishes.
        GameData.Instance.StartCoroutine(coroutineRedisCommand(command, successAction, arguments));
    }

    private static IEnumerator coroutineRedisCommand(string command, Action<string> successAction = null, params string[] arguments)
    {
        RedisCommandInvokeAsk ask = SocialSDK.RedisCommandInvoke(TROPHIES_REDIS_ID, command, TROPHIES_HASHSET_ID, arguments);
        // Resumes when the SDK request completes; successAction then runs once per returned
        // string, and not at all when there are none.
        yield return ask;

        if (ask.Result_Strings != null)
        {
            foreach (string result in ask.Result_Strings)
            {
                if (successAction != null)
                    successAction.Invoke(result);
            }
        }
    }
}
