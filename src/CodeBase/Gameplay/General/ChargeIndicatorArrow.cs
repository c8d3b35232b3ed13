/*
 * Shows one arrow image that fades in over and over and, each frame while a target is set, turns
 * to point at that target. The setters only store values, and OnEnable reads them. A caller must
 * therefore set the delay and show time before activating the object. OnEnable then makes the
 * image fully transparent and, after the delay, starts a looping iTween fade on the arrow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ChargeIndicatorArrow : MonoBehaviour {

    public RectTransform Arrow;
    private Image _arrowImage;
    private GameObject Target;
    public bool UseTargetDirectionInsteadOfTargetPosition = false;
    private Color _targetColor;
    private float StartDelay = 0.0f;
    private float ShowTime = 1.0f;

    // Use this for initialization
    void OnEnable () {
        // The image is looked up lazily here and in SetColor, so whichever of the two runs first
        // finds it.
        if (_arrowImage == null)
        {
            _arrowImage = Arrow.GetComponent<Image>();
        }
        ResetAlpha();
        // Reads StartDelay and ShowTime at the moment of enabling; changing them later has no
        // effect until the object is enabled again.
        StartCoroutine(StartFadeing(StartDelay));
    }

    // Update is called once per frame
    void Update () {
	    if (Target != null)
        {
            UpdateRotation();
        }
	}

    private void ResetAlpha()
    {
        Color tempSpriteColor = _arrowImage.color;
        tempSpriteColor.a = 0.0f;
        _arrowImage.color = tempSpriteColor;
    }

    private IEnumerator StartFadeing(float StartDelay)
    {
        yield return new WaitForSeconds(StartDelay);

        Hashtable fadeArgs = new Hashtable();
        // Loops the fade of the arrow's alpha towards 1 over ShowTime seconds, so the arrow keeps
        // pulsing while the object is active.
        fadeArgs.Add("looptype", iTween.LoopType.loop);
        fadeArgs.Add("time", ShowTime);
        fadeArgs.Add("alpha", 1);
        iTween.FadeTo(Arrow.gameObject, fadeArgs);
    }

    public void SetTarget(GameObject TargetObject)
    {
        Target = TargetObject;
    }

    public void SetDelay(float Delay)
    {
        StartDelay = Delay;
    }

    public void SetShowTime(float Time)
    {
        ShowTime = Time;
    }

    public void SetColor(Color color)
    {
        _targetColor = color;

        if (_arrowImage == null)
        {
            _arrowImage = Arrow.GetComponent<Image>();
        }

        _arrowImage.color = color;
    }

    public void SetPositionOffset(float offset)
    {
        // Only the local y is replaced, which sets the arrow's distance from this object's origin;
        // x and z are kept.
        Vector3 temp = Arrow.gameObject.transform.localPosition;
        temp.y = offset;
        Arrow.gameObject.transform.localPosition = temp;
    }

    private void UpdateRotation()
    {
        if (Target != null)
        {
            if (UseTargetDirectionInsteadOfTargetPosition)
            {
                // Builds a point 1000 units out along the direction from this object to the
                // target.
                Vector3 TargetPosition = gameObject.transform.position + ((Target.transform.position - gameObject.transform.position).normalized * 1000.0f);
                transform.rotation = Quaternion.LookRotation(TargetPosition - transform.position);
            }
            else
            {
                transform.rotation = Quaternion.LookRotation(Target.gameObject.transform.position - transform.position);
            }
            // Keeps only the yaw read back from Arrow and tips the arrow 90 degrees about X, so
            // any pitch or roll from LookRotation is dropped.
            transform.rotation = Quaternion.Euler(90, Arrow.transform.eulerAngles.y, 0);
        }
    }
}
