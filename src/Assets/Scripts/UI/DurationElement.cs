/*
 * Timer widget that follows a world object on the UI canvas and drains a fill image over a set
 * duration, then destroys itself. StartCounting activates it and starts the clock. With no
 * duration set, it is destroyed on its first counting frame. It hides itself whenever its owner is
 * missing or inactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class DurationElement : MonoBehaviour
{
    public Image TimerFill;
    public float OffsetY;

    private GameObject owner;
    private RectTransform rect;
    private float duration;
    private float startTimestamp;
    private bool counting;
    private Canvas parentCanvas;

    void Start()
    {
        rect = GetComponent<RectTransform>();
        parentCanvas = Utils.findParentCanvas(gameObject);
    }

    protected virtual void LateUpdate()
    {
        if (owner == null || !owner.activeSelf)
        {
            gameObject.SetActive(false);
            return;
        }

        Vector3 viewportPos = CameraMain.main.WorldToViewportPoint(owner.transform.position);
        // Shifting the viewport point by 0.5 gives an offset from the screen centre, which is then
        // divided by the canvas scale factor to get canvas units.
        viewportPos.x -= 0.5f;
        viewportPos.y -= 0.5f;
        Vector3 screenPos = LevelController.Instance.uiCamera.ViewportToScreenPoint(viewportPos);
        screenPos = screenPos / parentCanvas.scaleFactor;
        screenPos.y += OffsetY;
        rect.anchoredPosition = screenPos;
    }

    void Update()
    {
        if (counting)
        {
            if (Time.time - startTimestamp < duration)
            {
                // The fill runs from 1 down to 0; 2 s into a 5 s duration it is 0.6.
                TimerFill.fillAmount = (duration - (Time.time - startTimestamp)) / duration;
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
    }

    public void SetDuration(float duration)
    {
        this.duration = duration;
    }

    public void StartCounting()
    {
        gameObject.SetActive(true);
        startTimestamp = Time.time;
        counting = true;
    }

    public void refreshStartTimestamp()
    {
        startTimestamp = Time.time;
    }

    public void assignOwner(GameObject obj)
    {
        owner = obj;
    }
}
