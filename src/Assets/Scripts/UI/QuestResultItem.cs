/*
 * References to one quest result row's name, status icon, XP and coin texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestResultItem : MonoBehaviour {
    public Text baseName;
    public Image statusImage;
    public Text xpRewardText;
    public Text coinRewardText;
}
