/*
 * Shows the player's gem count and animates a countdown when gems are spent. It listens to
 * GameData's GemsAmountChanged while enabled. A decrease emits five particles and tweens the
 * number from the displayed amount down to the new total over one second.
 */
using UnityEngine;
using UnityEngine.UI;

public class GemsGameplayHandler : CurrencyGameplayHandler
{
    public ParticleSystem CurrencySpentParticles;

    private int currentDisplayedCurrencyAmount;

    private int profileCurrencyAmount
    {
        get { return GameData.Instance.getGems(); }
    }

    protected virtual void OnEnable()
    {
        GameData.Instance.GemsAmountChanged += currencyAmountChanged;
    }

    protected virtual void OnDisable()
    {
        // The guard allows for GameData being destroyed first when both are torn down.
        if (GameData.Instance)
        {
            GameData.Instance.GemsAmountChanged -= currencyAmountChanged;
        }
    }


    void Start()
    {
        Init();
        currentDisplayedCurrencyAmount = profileCurrencyAmount;
        countText.text = profileCurrencyAmount.ToString();
    }

    void currencyAmountChanged(int amount)
    {
        countText.text = GameData.Instance.getGems().ToString();

        // Only a negative amount starts the spend effect. Other changes just show the new total.
        if (amount < 0)
        {
            currencyAmountDecreased();
        }
    }

    void currencyAmountDecreased()
    {
        CurrencySpentParticles.Emit(5);

        iTween.Stop(gameObject);
        // Going from 100 to 70, the tween counts the text down from 100 to 70 with cubic ease-out.
        // It overwrites the total written just above.
        iTween.ValueTo(gameObject, iTween.Hash("from", currentDisplayedCurrencyAmount, "to", profileCurrencyAmount,
            "time", 1f, "delay", 0f, "easeType", iTween.EaseType.easeOutCubic, "onupdate", "updateCurrencyAnimation"));
    }

    protected virtual void updateCurrencyAnimation(float value)
    {
        // The tween value is truncated to an int for display.
        currentDisplayedCurrencyAmount = (int) value;
        countText.text = currentDisplayedCurrencyAmount.ToString();
    }
}
