/*
 * Holds the images and texts of one star entry for other code to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarContainer : MonoBehaviour
{
    public Image     flagCenterImage;
    public Image     flagImage;
    public Image     starIconSuccess;
    public Image     starIconFail;
    public Text      description;
    public Text      timerText;
}
