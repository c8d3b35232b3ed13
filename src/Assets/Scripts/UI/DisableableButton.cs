/*
 * Greys out a Button by dimming its CanvasGroup, tinting the listed Images and disabling the
 * Button; enabling it again restores the saved colours. If SetState is called before Awake, it
 * only records the wanted state, and Awake applies it through isDisableOnStart.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableableButton : MonoBehaviour
{
    public bool isDisableOnStart;

    public Image[] Images;

    private CanvasGroup canvasGroup;

    private Color[] originalImagesColors;
    private Button button;

    private bool isInitialized;

    protected virtual void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        button = GetComponent<Button>();

        // Colours are saved only here, so enableButton restores what the Images had at Awake, not
        // any later changes.
        originalImagesColors = new Color[Images.Length];
        for (int i = 0; i < Images.Length; i++)
        {
            originalImagesColors[i] = Images[i].color;
        }

        isInitialized = true;
        if (isDisableOnStart)
        {
            SetState(false);
        }

        isInitialized = true;
    }

    public bool GetState()
    {
        return button.enabled;
    }

    public void SetState(bool enabled)
    {
        if (!isInitialized)
        {
            isDisableOnStart = !enabled;
        }
        else
        {
            if (enabled)
                enableButton();

            else
                disableButton();
        }
    }

    private void enableButton()
    {
        canvasGroup.alpha = 1f;
        button.enabled = true;
        for (int i = 0; i < Images.Length; i++)
        {
            Images[i].color = originalImagesColors[i];
        }
    }

    private void disableButton()
    {
        // The group alpha of 0.6 multiplies the tint's 0.6 alpha, so the listed images end up at
        // about 0.36 opacity.
        canvasGroup.alpha = 0.6f;
        button.enabled = false;
        for (int i = 0; i < Images.Length; i++)
        {
            Images[i].color = new Color(0.3f, 0.3f, 0.3f, 0.6f);
        }
    }
}
