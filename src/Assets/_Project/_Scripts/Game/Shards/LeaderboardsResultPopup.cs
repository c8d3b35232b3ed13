/*
 * Shows the event timer's time string on start, and can rewind or animate the local player's climb
 * in a leaderboard list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsResultPopup : MonoBehaviour {
	public LiveEventTimer liveEventTimer;
	public LeaderboardHandler leaderboardHandler;
	public Text currentScore;

	public void Start() {
		this.currentScore.text = liveEventTimer.getTimeString();
	}

	/// <summary>
	/// Undoes an advancement by moving the player at currentPlayerPosition back to
	/// initialPlayerPosition, while those in between shift up one with their ranks lowered. For
	/// example, with initial 5 and current 2, entries 3–5 move to 2–4 and the player goes to index
	/// 5 with rank 6.
	/// </summary>
	public void swapPlayerPosition(List<LeaderboardPlayer> players, int initialPlayerPosition, int currentPlayerPosition) {
		if (currentPlayerPosition >= initialPlayerPosition) {
			return;
		}
		LeaderboardPlayer currentPlayer = players[currentPlayerPosition];
		currentPlayer.localPosition = initialPlayerPosition + 1;
		for (int i = currentPlayerPosition; i < initialPlayerPosition; i++) {
			LeaderboardPlayer player = players[i + 1];
			player.localPosition = player.localPosition - 1;
			players[i] = player;
		}
		players[initialPlayerPosition] = currentPlayer;
	}

	public void startSwapAnimation(int initialPlayerPosition, int currentPlayerPosition) {
		// The indices are zero-based and the handler expects one-based ranks; only upward moves
		// are animated.
		if (initialPlayerPosition > currentPlayerPosition) {
			this.leaderboardHandler.AnimatePlayerAdvancement(initialPlayerPosition + 1, currentPlayerPosition + 1);
		}
	}
}
