[System.Serializable]
public struct SurviveGivenTimeSpecificData
{
    public float SurviveTime;
}
