using UnityEngine;

public abstract class Activatable : MonoBehaviour
{
    public bool dropFromOrbit;
    public bool resetOnDropComplete;
    public SoundIds activatedSound = SoundIds.SOUND_NONE;

    private float _endTime = -1;

    public abstract Vector3[] getSpawnPosition();

    public abstract void deactivate();

    // end: the time at which the item deactivates itself, -1 to stay active
    public virtual void activate(float end)
    {
        _endTime = end;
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
        if (_endTime >= 0 && Time.time >= _endTime)
        {
            _endTime = -1;
            deactivate();
        }
    }
}
