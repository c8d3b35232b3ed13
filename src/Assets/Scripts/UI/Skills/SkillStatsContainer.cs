/*
 * Inspector-assigned references and values for one skill stat display.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillStatsContainer : MonoBehaviour 
{ 
    public Text skillCurrentText;
	public Text skillNextText;
	public float startWidth;
    public RectTransform rectTrans;
    public bool isActive;
}
