/*
 * A popup component holding the Text that shows an objective's name.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectivePopup : MonoBehaviour
{
	public Text objectiveName;
}
