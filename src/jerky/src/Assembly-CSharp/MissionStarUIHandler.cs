/*
 * Shows one star of a mission as completed or empty from saved progress, converting the mission
 * number (counted from 1) to an index counted from 0. It optionally shows the star's condition
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionStarUIHandler : MonoBehaviour
{
	public Text StarConditionText;

	public GameObject CompletedStar;

	public GameObject EmptyStar;

	public int StarIndex;

	public void SetStarCondition(StarCondition starCondition, int missionNumber)
	{
		SetStarState(missionNumber);
		// The condition value is set before its description is read.
		starCondition.SetStarConditionValue();
		if ((bool)StarConditionText)
		{
			StarConditionText.text = starCondition.StarConditionScript.getDescription();
		}
	}

	public void SetStarState(int missionNumber)
	{
		int mission = missionNumber - 1;
		bool flag = GameData.Instance.isMissionStarObtained(mission, StarIndex);
		CompletedStar.SetActive(flag);
		EmptyStar.SetActive(!flag);
	}
}
