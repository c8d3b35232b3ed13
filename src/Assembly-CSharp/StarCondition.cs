/// <summary>
/// Pairs a star condition script with a string parameter that it passes on.
/// </summary>
[System.Serializable]
public class StarCondition
{
    public StarConditionScript StarConditionScript;
    public string StarConditionParam;

    public void SetStarConditionValue()
    {
        StarConditionScript.setStarConditionValue(StarConditionParam);
    }
}
