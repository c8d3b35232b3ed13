/*
 * Fills one leaderboard row from a LeaderboardPlayer: name, formatted time, rank, movement arrow
 * and local-player highlight, plus an optional emblem and a rank circle sized to its text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class LeaderboardPlayerHandler : MonoBehaviour {
	public Text Name;
	public Text Time;
	public Text Rank;
	public GameObject DecreaseIcon;
	public GameObject IncreaseIcon;
	public Image Background;
	public Color localUserColor;
	public Image emblemImage;
	public RectTransform circle;
	public RectTransform textsBoxes;

	int padding = 10;

	public void SetPlayer(LeaderboardPlayer player) {
		this.Name.text = player.name;
		this.setTimeTextWithFormat(player);
		this.Rank.text = player.localPosition.ToString();
		this.DecreaseIcon.SetActive(player.status == LeaderboardStatus.Decrease);
		this.IncreaseIcon.SetActive(player.status == LeaderboardStatus.Increase);

		if (player.isLocalPlayer == true) {
			Background.color = localUserColor;
		}

		setGlobalPlayingPLayer();
	}

	public void SetEmblemImage(Sprite emblemSprite) {
		this.emblemImage.sprite = emblemSprite;
		this.emblemImage.gameObject.SetActive(emblemSprite != null);
	}

	private void setTimeTextWithFormat(LeaderboardPlayer player) {
		// For 72.34 s this gives "01:12.34". Minutes come from TotalMinutes, so times over an hour
		// stay in minutes; 61 minutes shows as "61".
		string secondsWithMilliseconds = (player.time.Seconds + player.time.Milliseconds / 1000.0f).ToString("00.00", CultureInfo.InvariantCulture);
		this.Time.text = String.Format("{0:00}:{1}", (int) player.time.TotalMinutes, secondsWithMilliseconds);
	}

	public void ChangeRank (int rank) {
		this.Rank.text = rank.ToString();
	}

	public void ChangeRankAnim(int rank) {
		// The punch scale pulses the rank text over one second, while the new number appears at
		// once.
		iTween.PunchScale(this.Rank.gameObject, iTween.Hash("amount", new Vector3(1.5f, 1.5f, 1.0f), "time", 1.0f));
		this.Rank.text = rank.ToString();
	}

	private void setGlobalPlayingPLayer() {
		if(textsBoxes) {
			// A Clamp whose lower bound is 70 and whose upper bound is the width itself returns
			// the larger of the two: text 30 wide plus 20 padding gives 70, and text 80 wide gives
			// 100. The texts then start at the circle's right edge.
			circle.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Clamp(Rank.preferredWidth + (2 * padding), 70, Rank.preferredWidth + (2 * padding)));
			textsBoxes.anchoredPosition = new Vector2(circle.anchoredPosition.x + circle.sizeDelta.x, textsBoxes.anchoredPosition.y);
		}
	}
}
