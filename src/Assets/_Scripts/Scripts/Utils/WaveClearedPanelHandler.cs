/*
 * Plays a wave-cleared banner each time the panel is enabled and optionally shows a reward. The
 * panel scales from 2 to 1 over 1 s and fades in over 0.5 s. It fades out over 0.3 s starting at
 * 1.7 s, stops particle emission after the Realtime.WaitFor1250Ms wait, and deactivates itself
 * after the Realtime.WaitFor3000Ms wait. SetReward fills the amount texts and icon sprite, then
 * reveals the icon with a spring scale from 3x.
 */
using System.Collections;
using static CoroutineUtils;
using UnityEngine;
using UnityEngine.UI;

public class WaveClearedPanelHandler : MonoBehaviour
{
    private CanvasGroup PanelCanvasGroup;

    public GameObject Reward;
    public Image RewardIcon;
    public Text[] RewardAmountTexts;
    public ParticleSystem[] Particles;

    public Sprite rewardIconCoins;
    public Sprite rewardIconGems;

    class RewardItem
    {
        public RewardType rewardType;
        public int rewardAmount;
        public TokenCurrencyChest chest;

        public RewardItem(RewardType type, int amount, TokenCurrencyChest tokenChest)
        {
            this.rewardType = type;
            this.rewardAmount = amount;
            this.chest = tokenChest;
        }
    }

    private RewardItem RewardToShow = null;

    /// <summary>
    /// With AlreadyWon set, both the reward and its icon are hidden. Otherwise each amount text
    /// reads, for example, "x5" for 5, and coins, gems or the chest's own icon set the sprite; any
    /// other type keeps the previous sprite. Chest is read only for chests. Starting the coroutine
    /// needs this object active.
    /// </summary>
    public void SetReward(RewardType RewardType, int RewardAmount, TokenCurrencyChest Chest, bool AlreadyWon = false)
    {
        if (!AlreadyWon)
        {
            for (int i = 0; i < RewardAmountTexts.Length; i++)
            {
                RewardAmountTexts[i].text = "x" + RewardAmount;
            }

            if (RewardType == RewardType.REWARD_COINS)
            {
                RewardIcon.sprite = rewardIconCoins;
            }
            else if (RewardType == RewardType.REWARD_GEMS)
            {
                RewardIcon.sprite = rewardIconGems;
            }
            else if (RewardType == RewardType.REWARD_CHEST)
            {
                RewardIcon.sprite = Chest.ChestIcon;
            }
            
            Reward.SetActive(true);
            RewardIcon.gameObject.SetActive(false);
            StartCoroutine(ShowRewardIcon());
        }
        else
        {
            Reward.SetActive(false);
            RewardIcon.gameObject.SetActive(false);
        }
    }
        
    public void Awake()
    {
        // Cached here because Awake runs before OnEnable, whose alpha tweens write to this
        // CanvasGroup.
        PanelCanvasGroup = GetComponent<CanvasGroup>();
    }

    public void OnEnable()
    {
        // iTween calls the "onupdate" method by name on onupdatetarget with each value, so
        // WaveCompleteScaleUpdate and WaveCompleteAlphaUpdate must keep these names.
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", 2,
            "to", 1,
            "time", 1f,
            "easetype", iTween.EaseType.easeOutExpo,
            "onupdatetarget", gameObject,
            "onupdate", "WaveCompleteScaleUpdate"
        ));

        iTween.ValueTo(gameObject, iTween.Hash(
            "from", 0,
            "to", 1f,
            "time", .5f,
            "delay", 0,
            "onupdatetarget", gameObject,
            "onupdate", "WaveCompleteAlphaUpdate"
        ));

        // Starts at 1.7 s and lasts 0.3 s, so the panel is fully transparent at 2 s, well before
        // HideIt deactivates it.
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", 1f,
            "to", 0f,
            "time", .3f,
            "delay", 1.7f,
            "onupdatetarget", gameObject,
            "onupdate", "WaveCompleteAlphaUpdate"
        ));

        StartCoroutine(StopParticles());
        StartCoroutine(HideIt());
    }

    void WaveCompleteScaleUpdate(float Value)
    {
        gameObject.transform.localScale = new Vector3(Value, Value, Value);
    }

    void WaveCompleteAlphaUpdate(float Value)
    {
        PanelCanvasGroup.alpha = Value;
    }

    IEnumerator StopParticles()
    {
        yield return Realtime.WaitFor1250Ms;

        foreach (ParticleSystem Particle in Particles)
        {
            if (Particle != null)
            {
                // Only stops emission, so particles already alive finish their lifetime.
                Particle.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }

    IEnumerator HideIt()
    {
        yield return Realtime.WaitFor3000Ms;
        this.gameObject.SetActive(false);
    }

    IEnumerator ShowRewardIcon()
    {
        // The icon stays hidden for this wait, set up in SetReward, so it pops in after the amount
        // text.
        yield return Realtime.WaitFor300Ms;

        RewardIcon.gameObject.SetActive(true);

        Hashtable scaleArgs = new Hashtable();
        scaleArgs.Add("scale", Vector3.one * 3);
        scaleArgs.Add("time", 0.4f);
        scaleArgs.Add("ignoretimescale", false);
        scaleArgs.Add("easetype", "spring");

        // ScaleFrom jumps the icon to 3x and springs back to its current scale over 0.4 s; with
        // ignoretimescale false it uses scaled time.
        iTween.ScaleFrom(RewardIcon.gameObject, scaleArgs);
    }
}
