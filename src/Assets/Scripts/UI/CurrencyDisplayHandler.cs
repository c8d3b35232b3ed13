/*
 * Shows the player's coin or gem balance, chosen by isGems, and animates it when GameData raises
 * change events. OnEnable subscribes to the amount-changed and not-enough events for that
 * currency, and OnDisable removes them. A gain or a spend stops running tweens and resets scale,
 * position and colour through resetDisplay. It then has iTween count
 * currentDisplayedCurrencyAmount toward the stored balance. A shortfall plays a red punch effect
 * and a sound instead, and gains also start a coroutine that later ends the particle burst.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyDisplayHandler : MonoBehaviour
{
	public Text CurrencyText;
	public ParticleSystem CurrencyGainedParticles;
	public ParticleSystem CurrencySpentParticles;
	public ParticleSystem NotEnoughCurrencyParticles;
	public bool isGems;

	/// <summary>
	/// Read fresh from GameData on every access, so it is the target balance, while
	/// currentDisplayedCurrencyAmount is the value still on screen.
	/// </summary>
	private ObscuredInt profileCurrencyAmount => isGems ? GameData.Instance.getGems() : GameData.Instance.getCoins();

	private ObscuredInt currentDisplayedCurrencyAmount;
	/// <summary>
	/// Handle kept so that a new gain can stop the pending shutdown and keep the gain particles
	/// emitting.
	/// </summary>
	private Coroutine delayedSoundAndParticlesDisable;

	/// <summary>
	/// Vector3.zero doubles as "not captured yet": the resting position is taken on the first
	/// animation, and later moves return there, undoing any leftover punch offset.
	/// </summary>
	private Vector3 startPos = Vector3.zero;

	protected virtual void Start()
	{
		currentDisplayedCurrencyAmount = profileCurrencyAmount;
		CurrencyText.text = currentDisplayedCurrencyAmount.ToString();
	}

	protected virtual void OnEnable()
	{
		if (isGems)
		{
			GameData.Instance.GemsAmountChanged += currencyAmountChanged;
			GameData.Instance.NotEnoughGems += notEnoughCurrency;
		}
		else
		{
			GameData.Instance.CoinsAmountChanged += currencyAmountChanged;
			GameData.Instance.NotEnoughCoins += notEnoughCurrency;
		}
	}

	protected virtual void OnDisable()
	{
		// Returns early when the GameData instance no longer exists, so there is nothing to
		// unsubscribe from.
		if (GameData.Instance == false)
		{
			return;
		}

		if (isGems)
		{
			GameData.Instance.GemsAmountChanged -= currencyAmountChanged;
			GameData.Instance.NotEnoughGems -= notEnoughCurrency;
		}
		else
		{
			GameData.Instance.CoinsAmountChanged -= currencyAmountChanged;
			GameData.Instance.NotEnoughCoins -= notEnoughCurrency;
		}
	}


	/// <summary>
	/// Snaps back to the resting position in 0.1 s, then punches scale and position for 1 s and
	/// turns the text red, fading back to white between 0.7 s and 0.9 s.
	/// </summary>
	private void notEnoughCurrency(int lackOfCurrency)
	{
		if (startPos == Vector3.zero)
		{
			startPos = transform.position;
		}

		//Check if it's already displaying an on-going animation
		if (iTween.tweens.Count > 0)
		{
			//Hide the not enough affect
			iTween.StopByName(CurrencyText.gameObject, "Color");
		}

		//Show not enough affect
		iTween.Stop(gameObject);
		gameObject.transform.localScale = new Vector2(1, 1);
		iTween.MoveTo(gameObject, startPos, 0.1f);
		iTween.PunchScale(gameObject, iTween.Hash("name", "PunchScale", "amount", new Vector3(1.5f, 1.5f, 1f), "time", 1f, "delay", 0.1f));
		iTween.PunchPosition(gameObject, iTween.Hash("name", "PunchPos", "amount", new Vector3(0f, -1f, 1f), "time", 1f, "delay", 0.1f));

		CurrencyText.color = Color.red;
		iTween.ColorTo(CurrencyText.gameObject, iTween.Hash("name", "Color", "color", Color.white, "delay", 0.7f, "time", 0.2f));
		AudioManager.Instance.playSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_NOT_ENOUGH_CURRENCY), false, 1f);
	}


	/// <summary>
	/// Only the sign of amount matters and zero does nothing; the animation target is read from the
	/// stored balance, not computed from amount.
	/// </summary>
	private void currencyAmountChanged(int amount)
	{
		if (amount > 0)
		{
			currencyAmountIncreased();
		}
		else if (amount < 0)
		{
			currencyAmountDecreased();
		}
	}


	/// <summary>
	/// The count-down starts at once and lasts 1 s on an easeOutCubic curve, e.g. with 150 shown
	/// and 120 stored the text falls from 150 to 120.
	/// </summary>
	private void currencyAmountDecreased()
	{
		CurrencySpentParticles.Emit(5);
		iTween.Stop(gameObject);
		resetDisplay();
		// iTween calls updateCurrencyAnimation by name on this GameObject each update, so that
		// method name must stay in step with this string.
		iTween.ValueTo(gameObject, iTween.Hash("from", (int)currentDisplayedCurrencyAmount, "to", (int)profileCurrencyAmount, "time", 1.0f, "delay", 0f, "easeType",
			iTween.EaseType.easeOutCubic, "onupdate", "updateCurrencyAnimation"));
	}

	private void resetDisplay()
	{
		if (startPos == Vector3.zero)
		{
			startPos = transform.position;
		}

		iTween.ScaleTo(gameObject, new Vector2(1, 1), 0f);
		iTween.MoveTo(gameObject, startPos, 0f);

		CurrencyText.color = Color.white;
	}

	private void currencyAmountIncreased()
	{
		// Emission is turned on here and turned off again by the coroutine about 1.2 s later.
		var x = CurrencyGainedParticles.emission;
		x.enabled = true;

		// On repeated gains the previous coroutine is stopped, which restarts the 1.2 s window
		// instead of cutting the new burst short.
		if (delayedSoundAndParticlesDisable != null)
		{
			StopCoroutine(delayedSoundAndParticlesDisable);
		}

		delayedSoundAndParticlesDisable = StartCoroutine(soundAndParticlesDisable());

		iTween.Stop(gameObject);
		resetDisplay();

		// The count-up waits 1 s and then runs for 1.7 s; with 100 shown and 150 stored the text
		// climbs from 100 to 150.
		iTween.ValueTo(gameObject, iTween.Hash("from", (int)currentDisplayedCurrencyAmount, "to", (int)profileCurrencyAmount, "time", 1.7f, "delay", 1f, "easeType",
			iTween.EaseType.easeInOutSine, "onupdate", "updateCurrencyAnimation"));

		iTween.Stop(CurrencyText.gameObject);
		CurrencyText.gameObject.transform.localScale = new Vector3(1, 1, 1);
		iTween.ShakeScale(CurrencyText.gameObject, iTween.Hash("y", .5f, "time", 1.2f, "delay", 1f));
	}

	protected virtual void updateCurrencyAnimation(float value)
	{
		// iTween passes the tweened float, and the cast truncates it, so 149.8 shows as 149 until
		// the final value arrives.
		currentDisplayedCurrencyAmount = (int)value;
		CurrencyText.text = currentDisplayedCurrencyAmount.ToString();
	}

	private IEnumerator soundAndParticlesDisable()
	{
		yield return CoroutineUtils.General.WaitFor1000Ms;

		var soundSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_EXP_LOOP);
		// Looping is switched off on the source of the first listed sound, so the loop sound plays
		// only once here.
		var currencyAddedSound = soundSpecs.getSource(soundSpecs.sounds[0]);
		currencyAddedSound.loop = false;
		AudioManager.Instance.playSound(soundSpecs, false, 1f);

		yield return CoroutineUtils.General.WaitFor200Ms;

		var x = CurrencyGainedParticles.emission;
		x.enabled = false;
	}
}
