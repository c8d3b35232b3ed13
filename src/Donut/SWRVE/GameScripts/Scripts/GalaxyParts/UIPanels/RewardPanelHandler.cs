/*
 * Drives a chest reward panel: the chest bobs until tapped, then its open animation plays and the
 * reward is revealed. Awake caches the chest's starting scale and positions and spawns the 3D
 * skill preview once. baseOnEnable restores the closed-chest state, rewires both buttons and saves
 * the Android back action, which OnDisable restores. Opening timing is passed to whoever sets
 * Delayed3DReward, and the continue click goes to ContinueClickedAction.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RewardPanelHandler : MonoBehaviour
{
	/// <summary>
	/// Receives the delay, in seconds, after which the opened chest's reward should appear.
	/// </summary>
	public delegate void DelayedReward(float delay);

	[Header("REWARD same")]
	public GameObject Rewards;
	public GameObject ContinueButton;
	public GameObject TapToOpenButton;
	public GameObject ChestParent;
	public GameObject ExplosionParticles;
	public ParticleSystem RewardParticles;
	public GameObject Chest;
	public RectTransform InfoParent;
	public GameObject Skills3DPrefab;
	public GameObject RewardParent;
	public Text RewardHeaderText;
	public Text DescriptionText;
	public Button FadeButton;
	public Image FadeBackground;
	public SoundIds ChestOpeningSound;
	public float ShowDelay;
	public Text HeaderUpText;
	public Image RankIcon;
    public Text FlagHeaderText;

    private float initialChestScale;
	private Vector3 initialInfoPosition;
	private Vector3 initialRewardPosition;
	[HideInInspector]
	public Skills3DPreview skills3DPreview;
	private Action _androidBackButtonPrevAction;
	public DelayedReward Delayed3DReward;
	public Action ContinueClickedAction;

	public void Awake()
	{
		//set things off
		ExplosionParticles.SetActive(false);
		RewardParticles.gameObject.SetActive(false);
		// Scale and positions are cached once, so every later reset returns to the layout the
		// panel was built with.
		initialChestScale = Chest.transform.localScale.x;
		initialInfoPosition = InfoParent.localPosition;
		initialRewardPosition = Rewards.transform.localPosition;

		// The preview is spawned under RewardParent on the UI layer at 220x scale, so it renders
		// inside the panel. Its figure is turned to face the viewer.
		var spawned3DChar = Instantiate(Skills3DPrefab, RewardParent.transform);
		skills3DPreview = spawned3DChar.GetComponent<Skills3DPreview>();

		GameObjectExtension.SetLayerRecursively(spawned3DChar, LayerMask.NameToLayer("UI"));
		spawned3DChar.transform.localScale = new Vector3(220, 220, 220);
		spawned3DChar.transform.localPosition = new Vector3(0, 0, 0);
		var skills3DComponent = spawned3DChar.GetComponent<Skills3DPreview>();
		skills3DComponent.pioneer.transform.parent.localEulerAngles = new Vector3(-18, -180, 0);
	}

	/// <summary>
	/// Not a Unity message, so it runs only when called, and it must run each time before the chest
	/// can be opened again.
	/// </summary>
	public void baseOnEnable()
	{
		// The current back action is kept so OnDisable can restore it once the panel closes.
		_androidBackButtonPrevAction = GameData.Instance.getAndroidBackButton();
		GameData.Instance.disableAndroidBackButton();
		ExplosionParticles.gameObject.SetActive(false);
		RewardParticles.gameObject.SetActive(false);
		ContinueButton.SetActive(false);
		TapToOpenButton.SetActive(false);
		RewardParent.SetActive(false);
		RewardHeaderText.gameObject.SetActive(false);
		DescriptionText.gameObject.SetActive(false);
		ChestParent.SetActive(false);
		FadeButton.enabled = false;
		FadeButton.gameObject.SetActive(true);
		InfoParent.gameObject.SetActive(false);
		InfoParent.localPosition = Vector3.zero;
		Chest.GetComponent<SineMovement>().enabled = true;
		var chestAnim = Chest.GetComponent<Animation>();
		// Samples the opening clip at time 0 to put the chest back in its closed pose.
		chestAnim.clip.SampleAnimation(Chest, 0);
		RewardParent.transform.localScale = Vector3.one;
		Chest.transform.localScale = new Vector3(initialChestScale, initialChestScale, initialChestScale);
		// Listeners are cleared before adding, so repeated showings never call the handlers twice
		// per click.
		ContinueButton.GetComponent<Button>().onClick.RemoveAllListeners();
		TapToOpenButton.GetComponent<Button>().onClick.RemoveAllListeners();
		ContinueButton.GetComponent<Button>().onClick.AddListener(ContinueClicked);
		TapToOpenButton.GetComponent<Button>().onClick.AddListener(TapToOpenClicked);
		Rewards.transform.localPosition = initialRewardPosition;

	}

	private void OnDisable()
	{
		GameData.Instance.setAndroidBackButtonAction(_androidBackButtonPrevAction);
	}

	private void updateFadeColor(float alpha)
	{
		FadeBackground.color = new Color(0, 0, 0, alpha);
	}

	public void scalePanelAndBg()
	{
		// Stops every tween on this object first, so an earlier fade does not fight this one. The
		// fade then goes from clear to 75% black over 0.75s.
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject, iTween.Hash(//
						"from", 0f,   //
						"to", 0.75f,  //
						"time", 0.75f,          //
						"onupdate", "updateFadeColor"
						));

	}

	public void visualScaleAndPunch(GameObject objectToScale)
	{
        iTween.ScaleFrom(objectToScale, iTween.Hash("easeType", global::iTween.EaseType.spring, "scale", new Vector3(2.5f, 2.5f, 2.5f), "time", 0.45f, "islocal", true));
        iTween.PunchScale(InfoParent.gameObject, new Vector3(2.5f, 2.5f, 2.5f), 0.25f);

        ExplosionParticles.gameObject.SetActive(true);
	}

	public void visualMoveInfo()
	{
        // Slides the info block from the zero position set in baseOnEnable back to its cached
        // layout position.
        iTween.MoveTo(InfoParent.gameObject, iTween.Hash(//
		                "position", initialInfoPosition,   //
		                "easetype", global::iTween.EaseType.easeOutCubic,  //
		                "time", 0.75f,          //
		                "islocal", true));
	}

	public void setDescription(bool isSkillAwarded, Skill rewardedSkill)
	{
		RewardHeaderText.gameObject.SetActive(isSkillAwarded);
		DescriptionText.gameObject.SetActive(isSkillAwarded);

	    if (isSkillAwarded)
	    {
	        RewardHeaderText.text = rewardedSkill.GetName();
	        DescriptionText.text = rewardedSkill.GetDescription();
	    }
	}
	public void showContinueButtonAndEnableFadeButton()
	{
		ContinueButton.SetActive(true);
		FadeButton.enabled = true;
	}

	public void visualScaleAndMoveChest()
	{
		// The chest shrinks to nothing while sinking to y -140, both over 0.8s.
		iTween.ScaleTo(Chest, new Hashtable() { { "scale", Vector3.zero }, { "time", 0.8f }, { "islocal", true }, { "easetype", global::iTween.EaseType.easeInOutSine }, { "delay", 0.02f } });
		iTween.MoveTo(Chest, iTween.Hash("y", -140f, "easetype", global::iTween.EaseType.easeInOutSine, "time", 0.8f, "islocal", true));
	}

	public virtual void ContinueClicked()
	{
		if (ContinueClickedAction != null)
		{
			ContinueClickedAction();
		}
	}

	public void TapToOpenClicked()
	{
		TapToOpenButton.SetActive(false);
		RewardHeaderText.gameObject.SetActive(false);
		Animation chestAnimation = Chest.GetComponent<Animation>();
		//play animation
		chestAnimation.Play();
		Chest.GetComponent<SineMovement>().enabled = false;
		// The reward is timed to appear a quarter second after the opening clip ends.
		var delayValue = chestAnimation.clip.length + 0.25f;

		// Delayed3DReward must be assigned, because invoking an unset delegate throws.
		Delayed3DReward(delayValue);
		// The reward starts at zero scale so it can grow in when revealed.
		RewardParent.transform.localScale = Vector3.zero;

		iTween.MoveTo(Chest, iTween.Hash("y", -320f, "easetype", global::iTween.EaseType.easeOutBack, "time", delayValue, "islocal", true));


		if (ChestOpeningSound != SoundIds.SOUND_NONE)
		{
			AudioManager.Instance.playSound(ChestOpeningSound);
		}
	}

	public void Show(GameObject gameObjectToShow)
	{
		gameObject.SetActive(true);
		gameObjectToShow.SetActive(true);
	}

	public void Hide(GameObject gameObjectToHide)
	{
		gameObject.SetActive(false);
		gameObjectToHide.SetActive(false);
	}
}
