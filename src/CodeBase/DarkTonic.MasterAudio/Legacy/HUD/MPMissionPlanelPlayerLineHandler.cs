/*
 * Fills one player row in a mission panel with a name, a level label, four tinted images and a
 * loading-or-ready icon state. Callers set each piece independently, and every call writes
 * straight to the referenced UI components.
 */
using UnityEngine;
using UnityEngine.UI;

public class MPMissionPlanelPlayerLineHandler : MonoBehaviour
{
    public enum EIconType
    {
        ICON_LOADING,
        ICON_LOADED
    }

    public Text PlayerName;
    public Text PlayerLevel;
    public GameObject CheckmarkIcon;
    public GameObject LoadingIcon;
    public Image HighlightImage;
    public Image CorImage;
    public Image EndImage;

    public void SetColors(Color MainObjectColor, Color HighLightColor, Color CorElementColor, Color EndElementColor)
    {
        // The row's own background is the Image on this GameObject, so the row prefab must carry
        // one or this call fails.
        gameObject.GetComponent<Image>().color = MainObjectColor;
        HighlightImage.color = HighLightColor;
        CorImage.color = CorElementColor;
        EndImage.color = EndElementColor;
    }

    public void SetName(string Name)
    {
        PlayerName.text = Name;
    }

    public void SetLevel(int Level)
    {
        // Example: level 7 shows "LVL. 7".
        PlayerLevel.text = "LVL. " + Level;
    }

    public void SetIcon(EIconType Icon)
    {
        switch (Icon)
        {
            // While loading, the level text is hidden along with the checkmark. The loaded case
            // reverses all three toggles.
            case EIconType.ICON_LOADING:
                CheckmarkIcon.SetActive(false);
                LoadingIcon.SetActive(true);
                PlayerLevel.gameObject.SetActive(false);
                break;
            case EIconType.ICON_LOADED:
                CheckmarkIcon.SetActive(true);
                LoadingIcon.SetActive(false);
                PlayerLevel.gameObject.SetActive(true);
                break;
        }
    }
}
