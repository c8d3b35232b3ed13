/*
 * Map planet button for one mission. SetMission stores the mission and styles it as completed,
 * flawless or infested, and as full-colour or grayed out. A press raises PlanetSelected for an
 * available mission and UnavailablePlanetSelected otherwise. The two materials are static, shared
 * by all instances and loaded by the first Awake that finds them missing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class PlanetUIHandler : MonoBehaviour
{
	public List<MissionStarUIHandler> MissionStars;

	public Button PlanetSelectButton;
	public Text MissionNumberText;
	public Image MissionNumberCircle;
	public Image MissionNumberInfestedCircle;
	public Image MissionNumberFlawlessCircle;
	public Image HexBase;
	public Image CityMiniature;
	public Image InfestedHexBase;
	public Image OverlayGlow;
	public Image InfestedOverlayGlow;
	public Color InfestedColor;
	public Color CompletedColor;
	public Color CompletedFlawlessColor;

	private Mission currentMission;
	private int currentMissionNumber;
	private BossFightConfig currentBossFightConfig;

	private static Material grayedOutMaterial;
	private static Material colorMaterial;

	/// <summary>
	/// Receives the mission, its number and its boss config, the same arguments
	/// PlanetDetailsPopup.SetMission takes.
	/// </summary>
	public event Action<Mission, int, BossFightConfig> PlanetSelected;
	public event Action UnavailablePlanetSelected;

	protected virtual void Awake()
	{
		if (grayedOutMaterial == null)
		{
			grayedOutMaterial = Resources.Load("SpritesGrayedOut") as Material;
			colorMaterial = Resources.Load("SpritesDefault") as Material;
		}
		MissionNumberFlawlessCircle.color = CompletedFlawlessColor;
	}

	public void SetMission(Mission mission, int missionNumber, BossFightConfig bossFightConfig)
	{
		currentMission = mission;
		currentMissionNumber = missionNumber;
		currentBossFightConfig = bossFightConfig;

		bool isAvailable = isMissionAvailable();
		bool missionIsCompleted = isMissionCompleted();
		bool missionIsCompletedFlawless = isMissionCompletedFlawless();

		MissionNumberText.text = currentMissionNumber.ToString();
		MissionNumberText.color = Color.white;

		for (int i = 0; i < MissionStars.Count; i++)
			MissionStars[i].SetStarState(missionNumber);

		// Completed missions use the flawless or normal completed colour on the hex, glow and
		// number circle. Others show the infested variants, with the hex tinted InfestedColor.
		if (missionIsCompleted)
		{
			InfestedOverlayGlow.gameObject.SetActive(false);
			Color missionColor = missionIsCompletedFlawless ? CompletedFlawlessColor : CompletedColor;
			HexBase.color = missionColor;
			OverlayGlow.color = missionColor;
			MissionNumberCircle.color = missionColor;
		}
		else
			HexBase.color = InfestedColor;
		InfestedOverlayGlow.gameObject.SetActive(!missionIsCompleted);
		InfestedHexBase.gameObject.SetActive(!missionIsCompleted);
		MissionNumberInfestedCircle.gameObject.SetActive(!missionIsCompleted);
		OverlayGlow.gameObject.SetActive(missionIsCompleted);
		MissionNumberCircle.gameObject.SetActive(missionIsCompleted);

		MissionNumberFlawlessCircle.gameObject.SetActive(missionIsCompletedFlawless);

		// Unavailable missions gray out only these five images; the number text and stars are left
		// untouched.
		var mat = isAvailable ? colorMaterial : grayedOutMaterial;

		InfestedHexBase.material = mat;
		InfestedOverlayGlow.material = mat;
		MissionNumberInfestedCircle.material = mat;
		HexBase.material = mat;
		CityMiniature.material = mat;
	}

	private bool isMissionAvailable()
	{
		return GameData.Instance.isLevelAvailable(currentMissionNumber - 1);
	}

	private bool isMissionCompleted()
	{
		// Mission N counts as completed when N is at most the highest completed level plus one, so
		// with a highest of 4, missions 1 to 5 qualify.
		return currentMissionNumber <= GameData.Instance.getHighestCompletedLevel() + 1;
	}

	private bool isMissionCompletedFlawless()
	{
		bool missionIsCompleted = isMissionCompleted();
		if (missionIsCompleted)
		{
			// Flawless requires stars 0, 1 and 2 of the zero-based level.
			bool first = GameData.Instance.isMissionStarObtained(currentMissionNumber-1, 0);
			bool second = GameData.Instance.isMissionStarObtained(currentMissionNumber-1, 1);
			bool third = GameData.Instance.isMissionStarObtained(currentMissionNumber-1, 2);
			return (first && second && third);
		}
		return false;
	}

	public void PlanetButtonPressed()
	{
		if (isMissionAvailable())
		{
			// The null check makes a press with no subscribers do nothing.
			if (PlanetSelected != null) PlanetSelected(currentMission, currentMissionNumber, currentBossFightConfig);
		}
		else
		{
			if (UnavailablePlanetSelected != null) UnavailablePlanetSelected();
		}
	}

	public void SetCityMiniatureSprite(Sprite sprite)
	{
		CityMiniature.sprite = sprite;
	}
}
