/// <summary>
/// Serializable objective entry: its name and base experience reward.
/// </summary>
[System.Serializable]
public class ObjectiveGeneralData
{
	public string ObjectiveName;
	public int BaseObjectiveExp;
}
