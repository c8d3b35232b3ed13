using System;
using System.Collections.Generic;
using UnityEngine;

// How well the player does in the chapter being played (saved in the profile): it eases or hardens its next missions.
[Serializable]
public class DifficultyData
{
    // Largest change of the difficulty that the player's performance makes
    private const float MaxPerformanceModifier = 0.2f;

    public int CurrentChapterNumber = 1;
    // The lowest health (0 to 1) the player had in each mission finished in the current chapter
    public List<float> PlayerPerformances = new List<float>();

    public void RegisterPlayerPerformance(float lowestHealthPercentage)
    {
        PlayerPerformances.Add(Mathf.Clamp01(lowestHealthPercentage));
    }

    // From -MaxPerformanceModifier (the player barely survives) to +MaxPerformanceModifier (the player is never hurt)
    public float GetPerformanceDifficultyModifier(int level)
    {
        int chapterNumber = GameData.Instance.getCampaign().GetMissionChapterNumber(level);
        if (chapterNumber != CurrentChapterNumber)
        {
            CurrentChapterNumber = chapterNumber;
            PlayerPerformances.Clear();
        }

        if (PlayerPerformances.Count == 0)
        {
            return 0f;
        }

        float averagePerformance = 0f;
        for (int i = 0; i < PlayerPerformances.Count; i++)
        {
            averagePerformance += PlayerPerformances[i];
        }
        averagePerformance /= PlayerPerformances.Count;

        return (averagePerformance * 2f - 1f) * MaxPerformanceModifier;
    }
}
