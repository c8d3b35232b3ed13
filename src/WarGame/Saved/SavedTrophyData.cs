/*
 * Serializable save record of a trophy's progress, successful players and claim readiness.
 */
using System;

[Serializable]
public class SavedTrophyData
{
    public int Progress;
    public int SuccessfulPlayersAmount;
    public bool ReadyToClaim;
}
