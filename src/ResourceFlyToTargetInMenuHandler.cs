/*
 * Plays a collected-resource icon animation in three chained iTween stages: it grows while
 * drifting randomly, shrinks, then flies to the target while shrinking to its final scale. iTween
 * calls the named completion methods to move from one stage to the next. At the end it reports the
 * carried amount, plays a coin sound with a varied pitch, parks the icon off-screen and destroys
 * it two seconds later. The target and amount must be set before Animate, which does nothing
 * without a target.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class ResourceFlyToTargetInMenuHandler : MonoBehaviour {

    private GameObject CurrencyFlyTarget;
    /// <summary>
    /// Gets the carried amount once per animation, either on arrival or when the object is disabled
    /// mid-flight.
    /// </summary>
    public Action<int> OnTrasportCompleteAction;

    public int Id;
    private int NumberOfTransportedResource;
    /// <summary>
    /// Length of each stage in seconds, so the whole flight takes about three times this value.
    /// </summary>
    public float AnimationStageTime = 0.5f;

    public float ScaleStep1 = 3.0f;
    public float ScaleStep2 = 2.0f;
    public float ScaleStep3 = 1.0f;

    private bool IsAnimating = false;
    private Vector3 TransportPositionOffset = Vector3.zero;

    public void SetCurrencyFlyTarget(GameObject Target)
    {
        CurrencyFlyTarget = Target;
    }

    public void SetNumberOfTransportedResource(int NumberToSet)
    {
        NumberOfTransportedResource = NumberToSet;
    }

    public void SetTransportPositionOffset(Vector3 NewTransportPositionOffset)
    {
        TransportPositionOffset = NewTransportPositionOffset;
    }

    public void Animate()
    {
        if(CurrencyFlyTarget != null)
        {
            gameObject.SetActive(true);
            // Starts at zero scale so that the first stage grows from nothing.
            gameObject.transform.localScale = Vector3.zero;
            IsAnimating = true;
            AnimationStage1();
        }
    }

    private void AnimationStage1()
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("easeType", iTween.EaseType.easeOutSine);
        parameters.Add("scale", Vector3.one * ScaleStep1);
        parameters.Add("time", AnimationStageTime);
        parameters.Add("islocal", false);
        // iTween calls this method by its name when the scale finishes, which chains to stage two.
        parameters.Add("onComplete", "OnStage1Complete");

        iTween.ScaleTo(gameObject, parameters);

        // The integer overload of Random.Range is used, so each offset is a whole number from -4
        // to 3, because the upper bound is excluded.
        float MoveX = UnityEngine.Random.Range(-4, 4);
        float MoveY = UnityEngine.Random.Range(-4, 4);
        // rotation.z is a quaternion component, not an angle. A positive value sends the drift
        // left, and anything else sends it right.
        if(gameObject.transform.rotation.z > 0)
        {
            MoveX = Mathf.Abs(MoveX) * -1;
        }
        else
        {
            MoveX = Mathf.Abs(MoveX);
        }

        parameters = new Hashtable();
        parameters.Add("easeType", iTween.EaseType.easeOutSine);
        parameters.Add("position", gameObject.transform.position + new Vector3(MoveX, MoveY, 0));
        parameters.Add("time", AnimationStageTime);
        parameters.Add("movetopath", false);
        parameters.Add("isrect", false);

        iTween.MoveTo(gameObject, parameters);
    }

    private void OnStage1Complete()
    {
        AnimationStage2();
    }

    private void AnimationStage2()
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("easeType", iTween.EaseType.easeInSine);
        parameters.Add("scale", Vector3.one * ScaleStep2);
        parameters.Add("time", AnimationStageTime);
        parameters.Add("islocal", false);
        parameters.Add("onComplete", "OnStage2Complete");
        iTween.ScaleTo(gameObject, parameters);
    }

    private void OnStage2Complete()
    {
        AnimationStage3();
    }

    private void AnimationStage3()
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("easeType", iTween.EaseType.easeInSine);
        parameters.Add("position", CurrencyFlyTarget.transform.position);
        parameters.Add("time", AnimationStageTime);
        parameters.Add("movetopath", false);
        parameters.Add("isrect", false);
        parameters.Add("delay", 0.01f);
        parameters.Add("onComplete", "OnTransportComplete");
        parameters.Add("onUpdate", "OnTransportUpdate");
        iTween.MoveTo(gameObject, parameters);

        parameters = new Hashtable();
        parameters.Add("easeType", iTween.EaseType.linear);
        parameters.Add("scale", Vector3.one * ScaleStep3);
        parameters.Add("time", AnimationStageTime);
        parameters.Add("islocal", false);
        iTween.ScaleTo(gameObject, parameters);
    }

    void OnTransportComplete()
    {
        if(OnTrasportCompleteAction != null)
        {
            OnTrasportCompleteAction.Invoke(NumberOfTransportedResource);
        }

        SoundSpecs SE = ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_COLLECT_COIN);
        SE.Pitch = 2.0f + UnityEngine.Random.Range(-0.1f, 0.1f);
        AudioManager.Instance.playSound(SE);

        // Moves the icon far off-screen instead of hiding it, and clears IsAnimating so that
        // OnDisable during the later destroy does not report the amount a second time.
        gameObject.transform.position = new Vector3(-1000, -1000, 0);
        IsAnimating = false;

        Invoke("DestroySelf", 2.0f);
    }

    /// <summary>
    /// If the object is disabled or destroyed mid-flight, the amount is still reported once, so the
    /// resource is not lost.
    /// </summary>
    public void OnDisable()
    {
        if (IsAnimating)
        {
            if (OnTrasportCompleteAction != null)
            {
                OnTrasportCompleteAction(NumberOfTransportedResource);
            }
            GameObject.Destroy(this.gameObject);
        }
    }

    private void DestroySelf()
    {
        GameObject.Destroy(this.gameObject);
    }

}
