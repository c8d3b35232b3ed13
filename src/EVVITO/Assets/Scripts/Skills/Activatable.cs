using UnityEngine;
using UnityEngine.UI;

public abstract class Activatable : MonoBehaviour
{
    public bool dropFromOrbit;
    public bool resetOnDropComplete;
    public SoundIds activatedSound = SoundIds.SOUND_NONE;

    // the bar that shows the time left (set by HealthBarAssigner)
    [HideInInspector] public GameObject durationFillBase;
    [HideInInspector] public Image durationFill;

    private float _startTime;
    private float _endTime = -1;

    public abstract Vector3[] getSpawnPosition();

    public abstract void deactivate();

    // end: the time at which the item deactivates itself, -1 to stay active (an Invoke, so that it comes even while the item is inactive)
    public virtual void activate(float end)
    {
        _startTime = Time.time;
        _endTime = end;
        CancelInvoke("deactivate");
        if (end >= 0)
        {
            Invoke("deactivate", end - Time.time);
        }
        if (durationFillBase)
        {
            durationFillBase.SetActive(end >= 0);
        }
        if (activatedSound != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(activatedSound);
        }
    }

    public virtual bool isBlockingOtherActivations()
    {
        return false;
    }

    public virtual void setOwner(GameObject owner)
    {
    }

    protected virtual void Update()
    {
        if (durationFill && _endTime >= 0)
        {
            durationFill.fillAmount = Mathf.Clamp01((_endTime - Time.time) / (_endTime - _startTime));
        }
    }
}
