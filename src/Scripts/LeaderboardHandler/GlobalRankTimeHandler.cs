/*
 * Fills two labels: the time span's default string form, and the rank points inserted into a
 * localized format string.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GlobalRankTimeHandler : MonoBehaviour {

	public Text time;
	public Text rankPoints;

	public void SetRankTime(TimeSpan time, int rankPoints)
	{
		this.time.text = time.ToString();
		this.rankPoints.text = string.Format(Localizer.text("BONUS_RANK_POINTS"), rankPoints);
	}
}
