/*
 * Shows and hides a circle image with paired scale and alpha tweens. A selection flag makes
 * repeated Select or Deselect calls do nothing. Select activates the object, then grows it from
 * 0.7 scale while fading it in. Deselect shrinks and fades it out, and its completion callback
 * deactivates the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SelectionCircle : MonoBehaviour {
    /// <summary>
    /// While false, the first Select shows the circle instantly and then sets the flag, so every
    /// later Select animates.
    /// </summary>
    public bool animateFirstTime;
    private Image circleImage;
    private readonly float hideAnimLength = .4f;
    private bool isSelected;
    private readonly float showAnimLength = .6f;
    private Vector3 startAnimScale = new Vector3(.7f, .7f, .7f);

    protected virtual void Awake() {
        circleImage = GetComponent<Image>();
    }

    public void Select() {
        if (!isSelected) {
            gameObject.SetActive(true);
            if (!animateFirstTime) {
                animateFirstTime = true;
            }
            else {
                transform.localScale = startAnimScale;
                // Stopping every tween on the object also cancels a running Deselect fade, so its
                // disableObject callback cannot hide a circle that was just reselected.
                iTween.Stop(gameObject);
                iTween.ScaleTo(gameObject, new Hashtable {
                    { "scale", new Vector3(1, 1, 1) },
                    { "time", showAnimLength },
                    { "islocal", true},
                    { "easetype", iTween.EaseType.easeOutCubic},
                    { "delay", 0.02f }
                });
                // The fade starts from the current alpha, so an interrupted fade carries on from
                // where it stopped instead of jumping.
                iTween.ValueTo(gameObject, new Hashtable {
                    { "from", circleImage.color.a },
                    { "to", 1f },
                    { "time", showAnimLength },
                    { "easeType", iTween.EaseType.easeOutCubic },
                    { "onupdate", "updateAlpha" }
                });
            }

            isSelected = true;
        }
    }

    public void Deselect() {
        if (isSelected) {
            iTween.Stop(gameObject);
            iTween.ScaleTo(gameObject, new Hashtable {
                { "scale", startAnimScale },
                { "time", hideAnimLength },
                { "islocal", true},
                { "easetype", iTween.EaseType.easeOutCubic},
                { "delay", 0.02f }
            });
            iTween.ValueTo(gameObject, new Hashtable {
                { "from", circleImage.color.a },
                { "to", 0f },
                { "time", hideAnimLength },
                { "easeType", iTween.EaseType.easeOutCubic },
                { "onupdate", "updateAlpha" },
                { "oncomplete", "disableObject" }
            });
            isSelected = false;
        }
    }

    protected virtual void updateAlpha(float a) {
        // Only alpha is animated; the RGB channels are forced to white, replacing any tint set on
        // the image.
        circleImage.color = new Color(1f, 1f, 1f, a);
    }

    /// <summary>
    /// iTween invokes this by its oncomplete name at the end of the hide fade.
    /// </summary>
    protected virtual void disableObject() {
        gameObject.SetActive(false);
    }
}
