/*
 * Lays out a local leaderboard as a scrolling column of reward groups. Init creates a row per
 * player and buckets players into the tournament rewards for the league and event level given to
 * SetTournament. It then stacks group backgrounds and rows vertically and sizes the content to
 * fit. Row transforms and their y positions are kept for LeaderboardAnimation, which scrolls to
 * the local player and plays advancement animations. SetTournament must run first with a valid
 * index, because Init and createPlayer read the league index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LocalLeaderboardHandler : MonoBehaviour, ISnapParent {
	public RectTransform snapParent;
	public GameObject trophyGroup;
	public RectTransform contentPanel;
	public RectTransform playersContainer;
	public List<rewardCurrencyIcon> hc;
	public List<rewardCurrencyIcon> coin;
	public Sprite coinIcon;
	public Sprite hcIcon;
	public Sprite rpIcon;
	public LeaderboardAnimation LeaderboardAnimation;
	public GameObject PlayerPrefab;
	public Text leagueNameText;
	public Image leagueColorBar;
	public LeagueInfo[] leaguesInfo;

	[System.Serializable]
	public struct LeagueInfo {
		public Sprite[] leagueEmblems;
		public Color leaugeColor;
	}

	[System.Serializable]
	public struct rewardCurrencyIcon {
		public int startValue;
		public Sprite icon;
	}

	/// <summary>
	/// Row y positions in layout order, parallel to playersRects, filled by
	/// positionElementsAndCalculateTotalSize.
	/// </summary>
	private List<float> playersPositions;
	private List<RectTransform> playersRects;

	private int _leagueIndex;
	private int _eventLevel;

	public void Init(List<LeaderboardPlayer> players) {
		this.playersPositions = new List<float>();
		this.playersRects = new List<RectTransform>();

		// Index of the local player's row, used as the scroll target; it stays 0 if no row is
		// flagged.
		int playerIndex = 0;
		for (int i = 0; i < players.Count; i++) {
			this.playersRects.Add(this.createPlayer(players[i], i));

			if (players[i].isLocalPlayer) {
				playerIndex = i;
			}
		}

		// group players by reward
		List<int> playersInGroups = new List<int>();
		List<TournamentReward> groupAwards = new List<TournamentReward>();
		List<TournamentReward> awards = LeaderboardController.Instance.getTournamentRewards (this._leagueIndex, this._eventLevel);
		// Sorting by lastPosition ascending makes each player fall into the first reward whose
		// range covers them.
		awards.Sort(delegate(TournamentReward a, TournamentReward b) {
			int startValueA = a.lastPosition;
			int startValueB = b.lastPosition;
			return startValueA.CompareTo(startValueB);
		});

		for (int i = 0; i < awards.Count; i++) {
			int playersInNextGroup = 0;
			for (int j = 0; j < players.Count; j++) {
				// Grouped players are removed from the caller's list so no one is counted twice.
				// With lastPositions 1, 3 and 10 and ranks 1–12, the groups hold 1, 2 and 7
				// players, and ranks 11 and 12 stay in the list.
				if (players[j].localPosition <= awards[i].lastPosition) {
					playersInNextGroup++;
					players.RemoveAt(j);
					j--;
				}
			}

			// A reward that covers nobody gets no group.
			if (playersInNextGroup > 0) {
				playersInGroups.Add(playersInNextGroup);
				groupAwards.Add(awards[i]);
			}
		}

		// Rows are placed in list order, so players must arrive sorted by rank for each row to
		// land inside its group.
		float totalSize = this.positionElementsAndCalculateTotalSize(groupAwards, playersInGroups);
		float paddingRight = 150.0f;
		this.contentPanel.sizeDelta = new Vector2(this.contentPanel.sizeDelta.x, totalSize);
		// The players container is made 150 units narrower than the content panel.
		this.playersContainer.sizeDelta = new Vector2(this.contentPanel.rect.width - paddingRight, this.playersContainer.sizeDelta.y);
		this.playersContainer.SetAsLastSibling();

		// Animate the scroll to the local player position
		LeaderboardAnimation.AnimateScrollToPosition(-this.playersRects[playerIndex].localPosition.y, 1.0f);
	}

	private float positionElementsAndCalculateTotalSize(List<TournamentReward> awards, List<int> groupsCounts) {
		float elementsPadding = 1.0f;
		float minGroupPadding = 15;
		float playerHeight = this.PlayerPrefab.GetComponent<RectTransform>().sizeDelta.y;

		float position = 0;

		int playerCount = 0;
		for (int i = 0; i < groupsCounts.Count; i++) {
			// Calculate group size with space for player
			float groupHeight = minGroupPadding;
			int groupCount = groupsCounts[i];
			// A lone player gets 70 above and below, a pair gets 25, and larger groups get 15.
			if (groupCount == 1) {
				groupHeight = 70;
			} else if (groupCount == 2) {
				groupHeight = 25;
			}
			// With playerHeight 60 and three players, the padding is 15 and the size is 1×2 + 2×15
			// + 3×60 = 212, which matches how far the loop below advances position.
			float groupSize = elementsPadding * (groupsCounts[i] - 1) + (2 * groupHeight);
			groupSize += groupsCounts[i] * playerHeight;

			// Create the Group
			this.createGroup(awards[i], i % 2 == 0, -position, groupSize);

			position += groupHeight; // move down for player positioning

			// Set players positions and move one height by player
			for (int j = 0; j < groupCount; j++) {
				// Set player position
				this.playersRects[playerCount].localPosition = new Vector2(0, -(position + (playerHeight * 0.5f)));
				this.playersPositions.Add(this.playersRects[playerCount].localPosition.y);
				position += playerHeight;
				playerCount++;

				// Move the element padding
				if (j < groupCount - 1) {
					position += elementsPadding;
				}
			}

			// Move top for rewards
			position += groupHeight;
		}

		return position;
	}

	private RectTransform createPlayer(LeaderboardPlayer player, int index) {
		GameObject newPlayer = GameObject.Instantiate(this.PlayerPrefab, this.playersContainer, false) as GameObject;
		newPlayer.GetComponent<LeaderboardPlayerHandler>().SetPlayer(player);

		RectTransform newRect = newPlayer.GetComponent<RectTransform>();

		// Emblem index is 0 for the first row, 1 for the second and third, and 2 for the rest, so
		// each league's emblem array needs at least three sprites.
		int position = (index == 0 ? 0 : (index < 3 ? 1 : 2));
		newRect.GetComponent<LeaderboardPlayerHandler>().SetEmblemImage(this.leaguesInfo[_leagueIndex].leagueEmblems[position]);

		return newRect;
	}

	private void createGroup(TournamentReward award, bool showBackground, float position, float height) {
		GameObject newGroup = GameObject.Instantiate(this.trophyGroup, this.contentPanel, false) as GameObject;
		newGroup.name = "LocalGroup";
		newGroup.GetComponent<TrophyGroup>().SetPlayersAndReward(award, this);

		if (showBackground) {
			newGroup.GetComponent<Image>().enabled = false;
		}

		RectTransform newRect = newGroup.GetComponent<RectTransform>();
		newRect.sizeDelta = new Vector2(newRect.sizeDelta.x, height);
		newRect.localPosition = new Vector2(newRect.localPosition.x, position);
	}

	public RectTransform GetSnapParent() {
		return this.snapParent;
	}

	public void AnimatePlayerAdvancement(int startPosition, int endPosition) {
		this.LeaderboardAnimation.AnimatePlayerAdvancement(this.playersRects, this.playersPositions, startPosition, endPosition);
	}

	public void SetTournament(int leagueIndex, int eventLevel) {
		this._leagueIndex = leagueIndex;
		this._eventLevel = eventLevel;

		// Inactive elements on league panel and leave
		leagueColorBar.gameObject.SetActive (this._leagueIndex >= 0);
		if (this._leagueIndex < 0) {
			return;
		}
				
		// League index 0 reads the key ending in 1.
		this.leagueNameText.text = Localizer.text ("LEAGUE_TOURNAMENT_NAME_" + (this._leagueIndex + 1));
		this.leagueColorBar.color = this.leaguesInfo [this._leagueIndex].leaugeColor;
	}

	protected virtual void Update() {
		// Pressing G replays an advancement from 15 to 5 with the current rows; it relies on Init
		// having run.
		if (Input.GetKeyDown(KeyCode.G)) {
			LeaderboardAnimation.AnimatePlayerAdvancement(playersRects, playersPositions, 15, 5);
		}
	}
}
