/*
 * Holds references to one icon's background, image and text for other scripts.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapIcon : MonoBehaviour
{
    public Image iconBg;
    public Image iconImg;
    public Text text;
}
