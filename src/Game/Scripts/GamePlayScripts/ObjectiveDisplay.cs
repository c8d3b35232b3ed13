/*
 * Drives one row of the objectives list: its name, colour, progress fill and checkmark follow the
 * state of its ObjectiveData. ObjectivesTracker calls SetObjective, UpdateObjectiveStatus and
 * ChangeState. ChangeState hides a row by tweening its height to almost nothing and shows it by
 * tweening the height back. For a completed objective it can also load and attach a particle
 * effect to the player. A null _objective marks a row without a mission objective, and such a row
 * can always be hidden.
 */
using System;


using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// This script is used to update an objective item in the objectives list, in game
//  
// The objective item game object is placed under a canvas(dynamic ui), as a Prefab (UIObjective.prefab).
// This prefab contains the './Progress(UI Image - fill)' that displays the progress of certain types of objectives 
// and './ObjectiveBackground/Text(UI Text)' that displays the description of the objective.

public class ObjectiveDisplay : MonoBehaviour
{
    public Image ObjectiveProgress;
    public Text ObjectiveName;
    public Image Checkmark;
    public Image ObjectiveColor;
    public GameObject ObjectiveCompleteEffect;

    private RectTransform _rectTransform;
    private ObjectiveData _objective;

    /// <summary>
    /// Row height ranges from 55 when shown to -4 when fully hidden. The value is interpolated by
    /// _hidingProgress from 0 to 1.
    /// </summary>
    private float _minHeight = -4;
    private float _maxHeight = 55;
    private Color _inactiveObjectiveColor = new Color(0.5f, 0.5f, 0.5f);

    private float _hidingAnimationDuration = 0.3f;
    private bool _isHidden = false;
    private float _hidingProgress = 0;
    /// <summary>
    /// Holds only the delayed hide that runs after completion, so show can cancel it before it
    /// starts.
    /// </summary>
    private IEnumerator _hideOnCompleteCoroutine = null;

    private ResourceRequest AsyncResourceRequest;

    protected virtual void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        if (ObjectiveProgress != null) //make this null safe since its sometimes null, not sure why
        {
            ObjectiveProgress.fillAmount = 0;
            ObjectiveColor.gameObject.SetActive(true);
            Checkmark.gameObject.SetActive(false);
            ObjectiveProgress.gameObject.SetActive(false);
        }
    }

    public void SetObjective(ObjectiveData objective)
    {
        _objective = objective;
        ObjectiveName.text = _objective.Objective.LocalizedObjectiveName;
    }

    public void UpdateObjectiveStatus()
    {
        if (_objective.Objective.IsObjectiveActive)
        {
            ObjectiveName.color = Color.white;
            float value = _objective.Objective.ObjectiveProgress;
            ObjectiveColor.gameObject.SetActive(true);
            ObjectiveColor.color = _objective.Objective.ObjectiveColor;
            ObjectiveProgress.gameObject.SetActive(true);
            
            // Mandatory objectives hide their bar when progress is at 0 or 1. Optional objectives
            // keep it visible.
            if (value > 0 && value < 1)
            {
                ObjectiveProgress.gameObject.SetActive(true);
            }
            else
            {
                if (!_objective.ObjectiveDataAsset.IsOptional)
                {
                    ObjectiveProgress.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            ObjectiveColor.gameObject.SetActive(false);
            ObjectiveName.color = _inactiveObjectiveColor;
            // An inactive objective that is not completed stays grey with no checkmark.
            if (_objective.Objective.IsObjectiveCompleted)
            {
                ObjectiveColor.color = Color.white;
                ObjectiveColor.gameObject.SetActive(false);
                Checkmark.gameObject.SetActive(true);
                ObjectiveProgress.gameObject.SetActive(false);
            }
        }
    }

    protected virtual void Update()
    {
        if (_objective == null)
        {
            return;
        }

        float value = 0;
        if (_objective.Objective != null && _objective.Objective.IsObjectiveActive)
        {
            ObjectiveName.text = _objective.Objective.LocalizedObjectiveName;
            value = _objective.Objective.ObjectiveProgress;
            // Updates the fill every frame while progress is strictly between 0 and 1.
            if (value > 0 && value < 1)
            {
                ObjectiveColor.gameObject.SetActive(true);
                ObjectiveProgress.gameObject.SetActive(true);
                ObjectiveProgress.fillAmount = value;
            }
            else
            {
                if (_objective.Objective.IsObjectiveCompleted)
                {
                    ObjectiveColor.gameObject.SetActive(false);
                }
                else
                {
                    ObjectiveColor.gameObject.SetActive(true);
                    ObjectiveProgress.gameObject.SetActive(false);
                }
            }
        }
    }

    public void ShowIfActive()
    {
        // Hides rows that are finished or inactive, with the completion effect, and shows active
        // rows again.
        ChangeState(canBeHidden(), true);
    }

    public void ChangeState(bool shouldHide, bool shouldPlayEffect, bool hideOnComplete = true)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // A row hides only if it is not already hidden and is finished or inactive. A completed
        // objective waits 2 s with the effect on when hideOnComplete is true; otherwise it hides
        // at once.
        if (shouldHide && !_isHidden && canBeHidden())
        {
            if (_objective == null) //This is the 'bonus' list which has no Mission Objective object
            {
                if (hideOnComplete)
                {
                    _hideOnCompleteCoroutine = hide(2, false);
                    StartCoroutine(_hideOnCompleteCoroutine);
                }
                else
                {
                    StartCoroutine(hide(0, false));
                }
            }
            else if (_objective.Objective.IsObjectiveCompleted)
            {
                if (hideOnComplete)
                {
                    _hideOnCompleteCoroutine = hide(2, true);
                    StartCoroutine(_hideOnCompleteCoroutine);
                }
                else
                {
                    StartCoroutine(hide(0,true));
                }

                if (shouldPlayEffect)
                {
                    SpawnVFXRayOnPlayer();
                }
            }
            else
            {
                StartCoroutine(hide(0, false));
            }
        }
        else if (!shouldHide && _isHidden)
        {
            show();
        }
        else if(_objective != null && _objective.Objective.IsObjectiveCompleted)
        {
            ObjectiveCompleteEffect.SetActive(true);
        }
    }

    private IEnumerator hide(int delayTime, bool isEffectAvailable)
    {
        _isHidden = true;
        if (isEffectAvailable)
        {
            ObjectiveCompleteEffect.SetActive(true);
        }
        // The delay uses real time, so it runs even when the time scale is zero.
        yield return new WaitForSecondsRealtime(delayTime);
        iTween.Stop(gameObject);
        // Starting from _hidingProgress lets an interrupted show resume from the current height
        // rather than jumping.
        iTween.ValueTo(gameObject, iTween.Hash("from", _hidingProgress, "to", 1f, "time", _hidingAnimationDuration, "onupdate", "updateHidingAnimation"));
    }

    private void show()
    {
        if (_hideOnCompleteCoroutine != null)
        {
            StopCoroutine(_hideOnCompleteCoroutine);
            _hideOnCompleteCoroutine = null;
        }

        _isHidden = false;
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject, iTween.Hash("from", _hidingProgress, "to", 0f, "time", _hidingAnimationDuration, "onupdate", "updateHidingAnimation"));
    }

    private void updateHidingAnimation (float value) {
		// At value 0.5 the height is Lerp(55, -4, 0.5) = 25.5.
		_rectTransform.sizeDelta = new Vector2 (_rectTransform.sizeDelta.x, Mathf.Lerp (_maxHeight, _minHeight, value));
		_hidingProgress = value;
	}

    private bool canBeHidden()
    {
        if(_objective == null)
        {
            return true;
        }

        bool isActive = _objective.Objective.IsObjectiveActive;
        bool isCompleted = _objective.Objective.IsObjectiveCompleted;

        // not active and either completed or unable to complete
        return !isActive || isCompleted;
    }

    private void SpawnVFXRayOnPlayer()
    {
        try
        {
            AsyncResourceRequest = Resources.LoadAsync("Effects/Particles/VFX_ObjectiveComplete_Gold");
            // The effect is loaded asynchronously and attached in the completion callback.
            AsyncResourceRequest.completed += VFXAsyncRequestCompleted;
        }
        catch(Exception e)
        {
            Debug.LogError("SpawnVFX ERROR: " + e);
        }
    }


    public void VFXAsyncRequestCompleted(AsyncOperation asyncOperation)
    {
        GameObject objparticles = Instantiate(AsyncResourceRequest.asset) as GameObject;

        // The effect is placed at the player's position and parented to the player, so it follows
        // the ship.
        objparticles.transform.position = LevelController.Instance.player.transform.position;

        objparticles.transform.parent = LevelController.Instance.player.transform;

        AsyncResourceRequest.completed -= VFXAsyncRequestCompleted;
        AsyncResourceRequest = null;
    }

    void OnDisable()
    {
        if (AsyncResourceRequest != null)
        {
            // Unsubscribing on disable stops a late load from spawning the effect for a row that
            // is no longer active.
            AsyncResourceRequest.completed -= VFXAsyncRequestCompleted;
            AsyncResourceRequest = null;
        }
    }
}
