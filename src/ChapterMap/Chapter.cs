/*
 * Asset holding a chapter's star unlock threshold, its missions and boss fights, and background
 * visuals.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "Chapter", menuName = "Config/Galaxy/Chapter")]
public class Chapter : ScriptableObject
{
	public int StarsNeededToUnlock;

	public List<Mission> Missions;
	public List<BossFightConfig> BossFights;
	public Material BackgroundMaterial;
	public Texture BackgroundGradientPalette;
}
