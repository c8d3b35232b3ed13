/*
 * Shows a progress bar with reward slots spread along it and works out which rewards the progress
 * has reached. addReward appends to the list and lays the slots out again. setProgress fills the
 * bar, lights each reached slot with the shared shine material and counts the reached rewards. The
 * getters sum or pick the rewards between an already-won index and that count, so progress must be
 * set before they are read. clearRewards empties the list and resets particles, checkmarks and
 * progress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardProgressBar : MonoBehaviour
{
	/// <summary>
	/// Editor-assigned visuals for one slot; slot i shows reward i.
	/// </summary>
	[System.Serializable]
	public class RewardContainer
	{
		public GameObject rewardContainer;
		public Image rewardBG;
		public Image rewardIcon;
		public Text rewardAmount;
		public GameObject archievedParticle;
		public GameObject checkmark;
		public bool ShowRankPoints;
		public Text RankPointsTextRef;
	}

	protected class RewardItem
	{
		public RewardType rewardType;
		public int rewardAmount;
		public TokenCurrencyChest chest;
		/// <summary>
		/// -1 when no rank points are given; the slot's rank point label appears only for values
		/// above zero.
		/// </summary>
		public int rewardRankPoints;

		public RewardItem(RewardType type, int amount, TokenCurrencyChest tokenChest, int rankPoints = -1)
		{
			rewardType = type;
			rewardAmount = amount;
			chest = tokenChest;
			rewardRankPoints = rankPoints;
		}
	}

	public Sprite rewardIconCoins;
	public Sprite rewardIconGems;
	public Sprite rewardIconRankPoints;
	public Image fillbar;
	public List<RewardContainer> rewardContainers;

	protected List<RewardItem> _rewards;
	protected float _progressBarWidth;
	protected float _rewardWidth;
	/// <summary>
	/// Stored unclamped; setProgress clamps only its working copy.
	/// </summary>
	protected float _progress;
	/// <summary>
	/// Number of rewards reached as of the last setProgress call.
	/// </summary>
	protected int _numberOfGainedRewards;

	protected Material _shineMaterial;
	private bool _shineMaterialInitialized;

	protected virtual void Awake()
	{
		// The first slot's width stands for all slots, so at least one container must be assigned.
		_progressBarWidth = fillbar.GetComponent<RectTransform>().rect.size.x;
		_rewardWidth = rewardContainers[0].rewardContainer.GetComponent<RectTransform>().rect.size.x;

		// The first icon's material is captured before setProgress can set it to null; until then,
		// setProgress leaves icon materials untouched.
		_shineMaterial = rewardContainers[0].rewardIcon.material;
		_shineMaterialInitialized = true;
		clearRewards();
	}

	//align the reward containers on the progress bar and fill in their contents
	protected virtual void updateRewardList()
	{
		// Free width is split evenly; e.g. a 600-wide bar with 3 slots 100 wide gives a spacing of
		// 100 and x positions of 113, 313 and 513.
		float rewardSpacing = _rewards.Count > 0 ? (_progressBarWidth - _rewardWidth * _rewards.Count) / _rewards.Count : 0;
		for (int i = 0; i < rewardContainers.Count; i++)
		{
			rewardContainers[i].rewardContainer.SetActive(i < _rewards.Count);
			if (i < _rewards.Count)
			{
				RectTransform rt = rewardContainers[i].rewardContainer.GetComponent<RectTransform>();
				rt.anchoredPosition = new Vector2(1.13f * rewardSpacing + (rewardSpacing + _rewardWidth) * i, rt.anchoredPosition.y);

				rewardContainers[i].rewardAmount.text = "x" + _rewards[i].rewardAmount;
				if (_rewards[i].rewardType == RewardType.REWARD_COINS)
				{
					rewardContainers[i].rewardIcon.sprite = rewardIconCoins;
				}
				else if (_rewards[i].rewardType == RewardType.REWARD_GEMS)
				{
					rewardContainers[i].rewardIcon.sprite = rewardIconGems;
				}
				else if (_rewards[i].rewardType == RewardType.REWARD_RANKPOINTS)
				{
					// Rank point rewards read "+n" instead of "xn".
					rewardContainers[i].rewardAmount.text = "+" + _rewards[i].rewardAmount;
					rewardContainers[i].rewardIcon.sprite = rewardIconRankPoints;
				}
				else if (_rewards[i].rewardType == RewardType.REWARD_CHEST)
				{
					rewardContainers[i].rewardIcon.sprite = _rewards[i].chest.ChestIcon;
				}
				
				if(rewardContainers[i].ShowRankPoints && rewardContainers[i].RankPointsTextRef != null && _rewards[i].rewardRankPoints > 0)
				{
					// This label is only switched on here, never off.
					rewardContainers[i].RankPointsTextRef.gameObject.SetActive(true);
					rewardContainers[i].RankPointsTextRef.text = string.Format("+{0} ", _rewards[i].rewardRankPoints) + Localizer.text("RANK_POINTS");
				}
			}
		}

		// Reapplies the stored progress so the bar matches the new layout.
		setProgress(_progress);
	}

	private System.Collections.IEnumerator showRewardParticles(int rewardIndex, float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		rewardContainers[rewardIndex].archievedParticle.SetActive(true);
	}

	private System.Collections.IEnumerator scaleInRewardCoroutine(int rewardIndex, float delay)
	{
        yield return new WaitForSecondsRealtime(delay);
		var rewardIcon = rewardContainers[rewardIndex].rewardIcon.gameObject;
		rewardIcon.SetActive(true);

		var scaleArgs = new System.Collections.Hashtable();
		scaleArgs.Add("scale", Vector3.one * 3);
		scaleArgs.Add("time", 0.2f);
		scaleArgs.Add("ignoretimescale", true);
		scaleArgs.Add("easytype", " spring");
		iTween.ScaleFrom(rewardIcon, scaleArgs);

		// Indexes 0 and 1 end up with the star sound, and index 2 and up with the chest open
		// sound.
		var soundId = rewardIndex == 0 ? SoundIds.SOUND_XP_CHEST_CLOSED : SoundIds.SOUND_XP_CHEST_OPEN;
        soundId = rewardIndex >= 2 ? soundId : SoundIds.SOUND_RESULTS_PANEL_STAR_3;
		AudioManager.Instance.playSound(soundId);
		StartCoroutine(showRewardParticles(rewardIndex, 0.2f));
	}

	public void scaleInReward (int rewardIndex, float delay)
	{
		// Hidden first so the coroutine can reveal them after the delay.
		rewardContainers[rewardIndex].rewardIcon.gameObject.SetActive(false);
		rewardContainers[rewardIndex].archievedParticle.SetActive(false);
		StartCoroutine(scaleInRewardCoroutine(rewardIndex, delay));
	}

	public void addReward (RewardType rewardType, int rewardAmount, TokenCurrencyChest chest, int RankPoints = -1)
	{
		_rewards.Add(new RewardItem(rewardType, rewardAmount, chest, RankPoints));
		updateRewardList();
	}

	public void checkmarkReward (int rewardIndex)
	{
		rewardContainers[rewardIndex].checkmark.SetActive(true);
	}

	public virtual void setProgress(float progress)
	{
		_progress = progress;
		_numberOfGainedRewards = 0;

		progress = Mathf.Clamp(progress, 0, 1);
		// Progress covers only the bar width not taken by slots, and each reached slot adds its
		// full width; e.g. for a bar of 600 with 3 slots of 100 at progress 0.5, 0.5*300/600 =
		// 0.25, plus 100/600 for the slot at 1/3, gives about 0.417 with one gained reward.
		float fillAmount = progress*(_progressBarWidth-_rewards.Count*_rewardWidth)/_progressBarWidth;

		for (int i = 0; i < rewardContainers.Count && i < _rewards.Count; i++)
		{
			// Reward i counts as reached at (i+1)/count, so the last reward needs full progress.
			float rewardPosition = (1+i)/(float)_rewards.Count;
			if (progress >= rewardPosition)
			{
				fillAmount += _rewardWidth / (float)_progressBarWidth;
				_numberOfGainedRewards++;
			}
			rewardContainers[i].rewardBG.gameObject.SetActive(progress >= rewardPosition);
			if (_shineMaterialInitialized)
				rewardContainers[i].rewardIcon.material = progress >= rewardPosition ? _shineMaterial : null;

			// Once a checkmark is on, later calls leave it and the particle alone, so lowering
			// progress doesn't hide it; only clearRewards turns them off.
			if (!rewardContainers [i].checkmark.activeSelf && rewardContainers [i].archievedParticle) {
				rewardContainers [i].archievedParticle.SetActive (progress >= rewardPosition);
				rewardContainers [i].checkmark.SetActive (progress >= rewardPosition);
			}
		}

		// With no rewards, the fill equals the clamped progress.
		fillbar.fillAmount = fillAmount;
	}

	public float getProgress ()
	{
		return _progress;
	}

	public int getNumberOfGainedRewards()
	{
		return _numberOfGainedRewards;
	}

	public void clearRewards()
	{
		_rewards = new List<RewardItem>();
		for (int i = 0; i < rewardContainers.Count; i++) {
			if (rewardContainers [i].archievedParticle)
				rewardContainers [i].archievedParticle.SetActive (false);
			if (rewardContainers [i].checkmark)
				rewardContainers [i].checkmark.SetActive (false);
		}
		updateRewardList();
		setProgress(0);
	}

	public int getRewardAmount(RewardType rewardType, int numberOfRewardsAlreadyWon)
	{
		int rewardAmount = 0;
		// Sums from the already-won index up to the reached count; e.g. 1 already won and 3
		// reached adds rewards 1 and 2.
		for (int i = numberOfRewardsAlreadyWon; i < _numberOfGainedRewards && i < _rewards.Count; i++)
		{
			if (_rewards[i].rewardType == rewardType)
			{
				rewardAmount += _rewards[i].rewardAmount;
			}
		}
		return rewardAmount;
	}

	public int getCoinsReward(int numberOfRewardsAlreadyWon)
	{
		return getRewardAmount(RewardType.REWARD_COINS, numberOfRewardsAlreadyWon);
	}

	public int getGemsReward(int numberOfRewardsAlreadyWon)
	{
		return getRewardAmount(RewardType.REWARD_GEMS, numberOfRewardsAlreadyWon);
	}

	public int getRankPointsReward(int numberOfRewardsAlreadyWon)
	{
		return getRewardAmount(RewardType.REWARD_RANKPOINTS, numberOfRewardsAlreadyWon);
	}

	public TokenCurrencyChest getChestReward(int numberOfRewardsAlreadyWon)
	{
		// Returns the first chest in that same range, or null.
		for (int i = numberOfRewardsAlreadyWon; i < _numberOfGainedRewards && i < _rewards.Count; i++)
			if (_rewards[i].rewardType == RewardType.REWARD_CHEST)
				return _rewards[i].chest;
		return null;
	}

}
