/*
 * Animates the XP gained in the session with a counter text, a level bar, level labels and a
 * marker that rides the edge of the bar's fill. OnEnable works out the session XP with the
 * configured multipliers, starts an iTween count for the text and, after EnabledDelay, sets the
 * target that Update eases toward. On each frame, setLevelProgress turns the eased XP into a
 * level, the remaining XP and a fill amount by asking GameData, relative to the level and XP rest
 * given to SetLevelInformationBeforeAddXP. Coroutines running on real time play the looping count
 * sound and a closing sound, and pop the level labels on a level-up.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class handle the xp and level progress bar, which 
/// shows the earned XP and increased levels at scene start
/// </summary>
public class XpLevelProgressHandler : MonoBehaviour
{
    public Canvas parentCanvas;

	public Image levelFillImage = null;

    public Image progressIndicator;

	public Text playerXpText = null;
    
	public Text currentLevelText;

	public Text nextLevelText;

	[Tooltip("Can Be null")]
	public Text XpTextToUpdate;

	private AudioSource _expLoopSound;

	private int _visualLevel;
	private float _visualXpCounter;
	private float _visualXpTarget;
	private int prevLevel;
	private int prevXpRest;
    private bool Started;

    public float ProgressAnimationTime = 1.5f;
    public float EnabledDelay = 1.8f;

	// Multipliers from configs
	private float _xpMultiplierForEnemies = 1f;
	private float _xpMultiplierForObjectives = 1f;

	/// <summary>
	/// During a live event session the enemy multiplier comes from the event. Otherwise both
	/// multipliers come from remote config keys, with a default of 1.
	/// </summary>
	private void Awake()
	{
		if (GameData.Instance.isLiveEventSession())
		{
			_xpMultiplierForEnemies = GameData.Instance.getSessionLiveEvent().xpMultiplierForEnemies;
		}
		else
		{
			_xpMultiplierForEnemies = SWRVE.GetResourceAttribute<float>("Gameplay", "XpMultiplierForEnemies", 1f);
		}
		_xpMultiplierForObjectives = SWRVE.GetResourceAttribute<float>("Gameplay", "XpMultiplierForObjectives", 1f);
	}
	
	public void OnEnable()
	{
        // The first sound of the loop entry becomes a looping source, which OnDisable stops.
        _expLoopSound = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP).getSource(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP).sounds[0]);
        _expLoopSound.loop = true;

		_visualXpCounter = 0;
		_visualXpTarget = 0;
		_visualLevel = GameData.Instance.getPlayerLevel();

		int xpToAdd = GetTotalXp();

        // iTween calls updateTotalXp by name with a value counting from 0 up to the total.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", xpToAdd, "time", ProgressAnimationTime, "delay", EnabledDelay, "easeType", iTween.EaseType.easeInOutQuad, "onupdate", "updateTotalXp"));

        // Uses the same delay, so the bar and the text start together.
        StartCoroutine(increaseVisualXp(EnabledDelay, xpToAdd));

		if (xpToAdd > 0)
        {
            StartCoroutine(startCountingSound(EnabledDelay));
        }

        // Draws the bar at the starting level before any XP is added.
        setLevelProgress(0);
	}

	void OnDisable()
	{
		_expLoopSound.Stop();
		_expLoopSound.loop = false;
	}

	/// <summary>
	/// Positive values get a plus sign: 540 shows as +540 and 0 shows as 0.
	/// </summary>
	private void updateTotalXp(float value)
	{
		if(XpTextToUpdate != null)
        {
			XpTextToUpdate.text = value > 0 ? "+"+(int)value : string.Empty + (int)value;
        }
	}

	/// <summary>
	/// Example: objective XP of 100 + 50 at a multiplier of 1 gives 150, and enemy XP of 200 at 1.5
	/// gives 300. With a 0.2 boost the total is (150 + 300) * 1.2 = 540, truncated to an int.
	/// </summary>
	public int GetTotalXp()
	{
		float xpFromObjectives = (GameData.Instance.getSessionMandatoryObjectivesXp() + GameData.Instance.getSessionOptionalObjectivesXp()) * _xpMultiplierForObjectives;
		float xpFromEnemies = GameData.Instance.getSessionEnemyXp() * _xpMultiplierForEnemies;

		return (int)((xpFromObjectives + xpFromEnemies) * (1.0f + GameData.Instance.playerXPBoost));
	}

	void Update()
	{
		if (Started)
		{
            // Eases by a fraction of the gap on each frame using unscaled time, then snaps to the
            // target once less than 1 XP remains. With a gap of 450 and a 0.016 s frame, the step
            // is about 450 * 0.072 ≈ 32.
            if (_visualXpTarget - _visualXpCounter < 1)
            {
                _visualXpCounter = _visualXpTarget;
                Started = false;
            }
            else
            {
                _visualXpCounter = Mathf.Lerp(_visualXpCounter, _visualXpTarget, Time.unscaledDeltaTime * 4.5f);
            }

            setLevelProgress(Mathf.FloorToInt(_visualXpCounter));
        }
	}

	/// <summary>
	/// Every value comes from GameData's AfterAdd queries relative to prevLevel and prevXpRest, so
	/// those must be set for the bar to start at the right level.
	/// </summary>
	private void setLevelProgress(int xp)
	{

        int newLevel = GameData.Instance.getPlayerLevelAfterAdd(xp, prevLevel, prevXpRest);
        // The labels pop and the level-up sound plays when the displayed level differs from
        // GameData's level; a displayed level of 0 is skipped.
        if (_visualLevel != GameData.Instance.getPlayerLevel() && _visualLevel != 0)
		{
			_visualLevel = GameData.Instance.getPlayerLevel();
			setToScaleIn(0.0f, currentLevelText.gameObject, Vector3.up*3.0f);
			setToScaleIn(0.0f, nextLevelText.gameObject, Vector3.up*3.0f);
			AudioManager.Instance.playSound(SoundIds.SOUND_LEVEL_UP);
		}
		
		playerXpText.text = GameData.Instance.getPlayerRestXPAfterAdd(xp, prevLevel, prevXpRest).ToString() + " / " + GameData.Instance.GetExperienceToLevel(newLevel + 1).ToString();
		currentLevelText.text = string.Empty + newLevel;
		nextLevelText.text = string.Empty + (newLevel + 1);
		levelFillImage.fillAmount = GameData.Instance.getPlayerLevelProgressAfterAdd(xp, prevLevel, prevXpRest);

        Rect levelImageRect = levelFillImage.GetComponent<RectTransform>().rect;
        // Moves the marker to the edge of the bar's fill in screen units, taking the bar's
        // position as its centre, and places it above the bar by 0.75 of the marker's height.
        // Example: width 400, scale 1, fill 0.25 and centre x 500 give 100 + 500 - 200 = 400.
        progressIndicator.transform.position = new Vector3(levelImageRect.width * parentCanvas.scaleFactor * levelFillImage.fillAmount + levelFillImage.transform.position.x - levelImageRect.width * parentCanvas.scaleFactor / 2f, 
            levelFillImage.transform.position.y + levelImageRect.height / 2f * parentCanvas.scaleFactor + progressIndicator.GetComponent<RectTransform>().rect.height * 0.75f * parentCanvas.scaleFactor, 0);
}

	/// <summary>
	/// Only one label pop runs. While scaleIn holds a coroutine, further calls return, and nothing
	/// in this class resets it.
	/// </summary>
	private Coroutine scaleIn = null;
	private void setToScaleIn(float delay, GameObject item, Vector3 movementOffset)
	{
		if (scaleIn != null)
			return;

		item.SetActive(false);
		scaleIn = StartCoroutine(scaleInItem(delay, item, movementOffset));
	}

	/// <summary>
	/// Shows the item after the real-time delay, then scales it down from 3x, fades it in and moves
	/// it from the offset, each over 0.2 s.
	/// </summary>
	private IEnumerator scaleInItem(float delay, GameObject item, Vector3 movementOffset)
	{
		yield return new WaitForSecondsRealtime(delay);

		item.SetActive(true);

		Hashtable scaleHash = new Hashtable();
		scaleHash.Add("scale", Vector3.one * 3f);
		scaleHash.Add("time", 0.2f);
		scaleHash.Add("ignoretimescale", true);
		scaleHash.Add("easytype", "spring");
		iTween.ScaleFrom(item, scaleHash);
		iTween.FadeFrom(item, 0f, 0.2f);


		if (!movementOffset.Equals(Vector3.zero))
			iTween.MoveFrom(item, item.transform.position + movementOffset, 0.2f);
	}

	private IEnumerator increaseVisualXp(float delay, int amount)
	{
		yield return new WaitForSecondsRealtime(delay);
		_visualXpTarget += amount;
        Started = true;

		// The counting loop restarts now and is stopped 1.5 s later, followed by a closing sound.
		if (amount > 0)
		{
			StartCoroutine(startCountingSound(0f));
			StartCoroutine(endCountingSound(1.5f, true));
		}
	}

	/// <summary>
	/// Stopping first makes the loop restart from its beginning.
	/// </summary>
	private IEnumerator startCountingSound(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		_expLoopSound.Stop();
		AudioManager.Instance.playSound(_expLoopSound);
	}

	private IEnumerator endCountingSound(float delay, bool stopLoopingSound)
	{
		yield return new WaitForSecondsRealtime(delay);

		if (stopLoopingSound)
			_expLoopSound.Stop();

		AudioManager.Instance.playSound(SoundIds.SOUND_EXP_LOOP_END);
	}

	/// <summary>
	/// Stores the level and the leftover XP from before the gain; every progress query counts from
	/// these values.
	/// </summary>
	public void SetLevelInformationBeforeAddXP (int level, int xpRest)
	{
		prevLevel = level;
		prevXpRest = xpRest;
    }
}
