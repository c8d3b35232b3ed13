/*
 * Shows the player's rank level, points toward the next level, rank icons and points earned, and
 * can count the points up over time. setRankPoints sets a target, and Update then lerps the shown
 * points toward it one level segment at a time. After each step, updateRankPanel rolls over levels
 * and refreshes the bar, text, title and icons. A level rollover flags a scale-in animation on the
 * rank icon, which may then open the rank-up popup. A looping counting sound plays while the
 * points climb, and CountingHasEndedAction fires once the target is reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankPointsHandler : MonoBehaviour
{
	public Text rankPointsAmountText;
	public Image rankPointsFillBar;
	public Text currentRankTitle;
	public Image currentRankIcon;
	public GameObject currentRankAchievedParticle;

	public GameObject RankUpPopup;

	public Image nextRankIcon;
	public Text rankPointsEarnedText;

	/// <summary>
	/// -1 marks that nothing has been shown yet; Awake loads from GameData only while this value is
	/// still negative.
	/// </summary>
	private float _currentRankPoints = -1;
	private float _startingRankPoints;
	private float _targetRankPoints;
	private int _currentRankLevel;
	/// <summary>
	/// Set on each level rollover and consumed by updateRankIcons the next time the current rank
	/// icon path changes.
	/// </summary>
	private bool _showLevelUpAnimation;
	private float _fillAnimationStartingTime;
	private float _fillAnimationDuration;
	private string _currentRankIconPath;
	private string _nextRankIconPath;
	/// <summary>
	/// Invoked from Update in the frame the animated count reaches its target.
	/// </summary>
	public System.Action CountingHasEndedAction;
	private AudioSource _countingSound;

	[HideInInspector]
	public bool canShowRankUpPopup = true;

	private void Awake()
	{
		if (_currentRankPoints < 0)
        {
			UpdateRankPointsPanel();
        }
	}

	//update rankpanel from GameData rank and points, not animated
	public void UpdateRankPointsPanel ()
    {
		setRankPoints(GameData.Instance.getPlayerRankLevel(), GameData.Instance.getPlayerRankPoints());
	}
	
	public void OnDisable()
	{
		//if rank counting sound is still playing, mute it
		if (_countingSound != null)
		{
			_countingSound.Stop();
		}
	}
	
	private void Update()
	{
		// Runs only while the shown points are below the target, so after an instant setRankPoints
		// this does nothing.
		if (_targetRankPoints > _currentRankPoints)
		{
			// A gap under one point is snapped closed so the count finishes exactly on the target.
			if (_targetRankPoints - _currentRankPoints < 1)
			{
				_currentRankPoints = _targetRankPoints;
			}
			else
			{
				// Uses unscaled time, so a zero timeScale doesn't stall the count.
				var t = Mathf.Clamp((Time.unscaledTime - _fillAnimationStartingTime) / _fillAnimationDuration, 0, 1);
				// The lerp end is capped at the next level's threshold, so each level fills on its
				// own; e.g. level 3 at 80 toward 150 with a threshold of 100 lerps 80 to 100, then
				// updateFillBarProgress rolls to level 4 at 0 toward 50 and restarts the timer.
				var nextRankPoints = Mathf.Min(_targetRankPoints, GameData.Instance.getRankPointsToLevel(_currentRankLevel + 1));
				_currentRankPoints = Mathf.Lerp(_startingRankPoints, nextRankPoints, t);
			}
			
			if (_currentRankPoints >= _targetRankPoints)
			{
				if (CountingHasEndedAction != null)
				{
					CountingHasEndedAction();
				}
				stopCountingSound();
			}
			updateRankPanel();
		}
	}
	
	private void updateFillBarProgress()
	{
		var pointsRequiredForNextLevel = GameData.Instance.getRankPointsToLevel(_currentRankLevel + 1);
		// Uses the level on entry, before any rollover below.
		var playerMaxRank = _currentRankLevel >= GameData.Instance.getPlayerMaxRankLevel();

		// Each pass subtracts the threshold from the shown, starting and target points, so
		// thresholds act as per-level amounts; e.g. 130 with a threshold of 100 becomes the next
		// level with 30.
		while (_currentRankPoints >= pointsRequiredForNextLevel)
		{
			//level up
			_currentRankLevel++;
			_currentRankPoints -= pointsRequiredForNextLevel;
			_startingRankPoints = _currentRankPoints;
			_targetRankPoints -= pointsRequiredForNextLevel;
			_fillAnimationStartingTime = Time.unscaledTime;
			_showLevelUpAnimation = true;
			pointsRequiredForNextLevel = GameData.Instance.getRankPointsToLevel(_currentRankLevel + 1);
		}

		if (rankPointsFillBar)
		{
			// At max rank the bar is shown full and the text reads the max label instead of a
			// count.
			rankPointsFillBar.fillAmount = playerMaxRank ? 1 : _currentRankPoints / pointsRequiredForNextLevel;
		}

		if (rankPointsAmountText)
		{
			if (playerMaxRank)
			{
				rankPointsAmountText.text = Localizer.text("VALUE_MAX");
			}
			else
			{
				rankPointsAmountText.text = (int)_currentRankPoints + " / " + pointsRequiredForNextLevel;
			}
		}

		if (nextRankIcon)
		{
			nextRankIcon.gameObject.SetActive(!playerMaxRank);
		}
	}

	private void updateRankTitle ()
	{
		if (currentRankTitle)
		{
			currentRankTitle.text = Localizer.text(GameData.Instance.getPlayerRankName(_currentRankLevel));
		}
	}

	private System.Collections.IEnumerator showRankIconParticles(GameObject rankAchievedParticle, float delay)
    {
		// Waits in real time, turns on the particle, waits again, then opens the rank-up popup
		// unless canShowRankUpPopup has been cleared.
		yield return new WaitForSecondsRealtime(delay);
		rankAchievedParticle.SetActive(true);
		yield return CoroutineUtils.Realtime.WaitFor1000Ms;
		if (canShowRankUpPopup)
        {
			RankUpPopup.GetComponent<RankUpRewardPanel>().Show();
		}
    }

	private System.Collections.IEnumerator scaleInRankIconCoroutine(GameObject rankIcon, GameObject rankAchievedParticle, float delay)
	{
        yield return new WaitForSecondsRealtime(delay);
		rankIcon.SetActive(true);

		// The icon grows in from three times its size over 0.2 s regardless of timeScale, and the
		// particles follow 0.2 s later.
		var scaleArgs = new System.Collections.Hashtable();
		scaleArgs.Add("scale", Vector3.one * 3);
		scaleArgs.Add("time", 0.2f);
		scaleArgs.Add("ignoretimescale", true);
		scaleArgs.Add("easytype", " spring");
		iTween.ScaleFrom(rankIcon, scaleArgs);
		
		StartCoroutine(showRankIconParticles(rankAchievedParticle, 0.2f));

		AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_SHOW);
		AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_STAR_3);
	}

	public void scaleInRankIcon (GameObject rankIcon, GameObject rankAchievedParticle, float delay)
	{
		// Both are hidden first so the coroutine can reveal them after the delay.
		rankIcon.SetActive(false);
		rankAchievedParticle.SetActive(false);
		StartCoroutine(scaleInRankIconCoroutine(rankIcon, rankAchievedParticle, delay));
	}

	private void updateRankIcons ()
	{
		if (currentRankIcon)
		{
			string rankIconPath = GameData.Instance.getPlayerRankIconPath(_currentRankLevel);
			// The sprite is loaded and the level-up animation played only when the icon path
			// differs from the last one applied.
			if (rankIconPath != _currentRankIconPath)
			{
				var rankIcon = Resources.Load<Sprite>(rankIconPath);
				if (_showLevelUpAnimation)
				{
					//level up animation
					_showLevelUpAnimation = false;
					scaleInRankIcon(currentRankIcon.gameObject, currentRankAchievedParticle, 0);
				}
				_currentRankIconPath = rankIconPath;
				currentRankIcon.sprite = rankIcon;
			}
		}
		if (nextRankIcon)
		{
			string rankIconPath = GameData.Instance.getPlayerRankSmallIconPath(_currentRankLevel + 1);
			if (rankIconPath != _nextRankIconPath)
			{
				_nextRankIconPath = rankIconPath;
				nextRankIcon.sprite = Resources.Load<Sprite>(rankIconPath);
			}
		}
	}

	private void updateRankPanel()
	{
		updateFillBarProgress();
		updateRankTitle();
		updateRankIcons();
	}

	private void startCountingSound()
	{
		// The source is fetched once and reused until stopCountingSound drops it; Stop makes each
		// start play from the beginning.
		if (_countingSound == null)
		{
			var specs = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP);
			_countingSound = specs.getSource(specs.sounds[0]);
		}
		_countingSound.loop = true;
		_countingSound.Stop();
		AudioManager.Instance.playSound(_countingSound);
	}

	private void stopCountingSound()
	{
		// Plays the end sound only when a loop was running, and nulls the source so the next count
		// fetches a fresh one.
		if (_countingSound)
		{
			_countingSound.loop = false;
			_countingSound.Stop();
			_countingSound = null;
			AudioManager.Instance.playSound(SoundIds.SOUND_EXP_LOOP_END);
		}
	}
	
	public void setRankPoints(int rankLevel, int rankPoints, float animationDuration = 0)
	{
		_currentRankLevel = rankLevel;
		_targetRankPoints = rankPoints;
		_fillAnimationDuration = animationDuration;
		_fillAnimationStartingTime = Time.unscaledTime;

		// With no duration the points jump straight to the value; with a duration only the target
		// moves and Update counts toward it, with the sound started only when there is a gap.
		if (animationDuration <= 0)
		{
			_currentRankPoints = rankPoints;
			_startingRankPoints = rankPoints;
		}
		else if (_currentRankPoints != _targetRankPoints)
		{
			startCountingSound();
		}
		
		if (rankPointsEarnedText)
		{
			// An animated call still holds the old shown value, so e.g. 40 set to 65 shows "+25";
			// an instant call has just made them equal, so the label is hidden.
			var pointsEarnedThisGame = rankPoints - (int)_currentRankPoints;
			if (pointsEarnedThisGame > 0)
			{
				rankPointsEarnedText.text = "+" + (pointsEarnedThisGame);
			}

			rankPointsEarnedText.gameObject.SetActive(pointsEarnedThisGame > 0);
		}

		updateRankPanel();
	}

	private System.Collections.IEnumerator setRankPointsDelayed(int rankLevel, int rankPoints, float animationDuration, float delay) {
        // The wait is in unscaled time.
        yield return new WaitForSecondsRealtime(delay);
		setRankPoints(rankLevel, rankPoints, animationDuration);
    }

	public void setRankPoints(int rankLevel, int rankPoints, float animationDuration, float delay)
	{
		StartCoroutine(setRankPointsDelayed(rankLevel, rankPoints, animationDuration, delay));
	}

	public void setRank(int rankLevel)
	{
		// Resets to zero points at the given level with no animation.
		setRankPoints(rankLevel, 0);
		updateRankPanel();
	}
}
