/*
 * Shows one rarity token. SetUp looks up the rarity's specs, prints its name and the amount as a
 * percentage (15 becomes "15%"), and tints the frame, texts, highlight and glow from the rarity's
 * colours. The glow is hidden only for TIER_1.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class LiveEventTokenHandler : MonoBehaviour 
{
	public Image FrameImage;
    public Image HighliteImage;

	public Text AmountText;
    public Text RarityText;

    public GameObject Glow;

    public void SetUp( RarityIds TokenId, int Amount )
    {
        var rs = ListConfig<RaritySpecs, RarityIds>.getSpecs(TokenId);

        RarityText.text = rs.getRarityString();

        AmountText.text = Amount + "%";

        Glow.SetActive(false);
        if (TokenId != RarityIds.TIER_1)
        {
            Glow.SetActive(true);
        }

        FrameImage.color = rs.MediumColour;
        // Adding 0.25 to each colour channel makes the text a lighter version of the frame colour.
        AmountText.color = rs.MediumColour + new Color(0.25f, 0.25f, 0.25f);
        RarityText.color = rs.MediumColour + new Color(0.25f, 0.25f, 0.25f);
        HighliteImage.color = rs.LightColour;
        Glow.GetComponent<Image>().color = rs.LightColour;
    }
}
