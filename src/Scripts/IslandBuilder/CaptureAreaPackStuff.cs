/*
 * Reveals the children of the stage objects one by one as capture progress rises, popping each
 * child in from zero scale. PackStuffEndCallback then closes out the packing with timed tweens on
 * the parachute, harness, lid and box. objectiveStart counts the children and builds the tween
 * tables, so it must run before the callback.
 */
using System.Collections;
using UnityEngine;

public class CaptureAreaPackStuff : CaptureArea
{
	[SerializeField]
	GameObject[] stageGameObjects;

	[SerializeField]
	GameObject parachuteGameObject;
	[SerializeField]
	GameObject lidGameObject;
	[SerializeField]
	GameObject harnessGameObject;
    [SerializeField]
    GameObject boxGameobject;

	int childsCount;
	int lastIndex;

	Hashtable parachuteScaleHashtable;
	Hashtable lidRotateHashtable;
	Hashtable harnessScaleHashtable;
    Hashtable boxPositionHashtable;

	#region Objective
	protected override void objectiveStart()
	{
        base.objectiveStart();
		lastIndex = -1;
		foreach (GameObject stageGameObject in stageGameObjects)
		{
			childsCount += stageGameObject.transform.childCount;
		}
		prepareHashtables();
	}

	protected override void objectiveUpdate()
	{
        base.objectiveUpdate();
		// Progress maps to the last child index to show. With 10 children, progress 0.5 gives
		// Lerp(-1, 9, 0.5) = 4, so children 0..4 are shown. The cast truncates toward zero, so any
		// progress above 0 already reaches index 0.
		int newIndex = (int)Mathf.Lerp(-1, childsCount - 1, ObjectiveProgress);

		if (newIndex != lastIndex)
		{
			lastIndex = newIndex;
			updateObjects();
		}
	}
    #endregion

    /// <summary>
    /// The lid opens at once, the harness scales up at 1.75 s, and the parachute halves in size
    /// from 2 s. The box rises 15 world units over 5 s from 3.25 s and is then hidden by
    /// deactivateBox, which the oncomplete string names.
    /// </summary>
    public void PackStuffEndCallback()
	{
        iTween.ScaleTo(parachuteGameObject, parachuteScaleHashtable);
        iTween.ScaleTo(harnessGameObject, harnessScaleHashtable);
        iTween.RotateAdd(lidGameObject, lidRotateHashtable);
        iTween.MoveAdd(boxGameobject, boxPositionHashtable);
    }

    /// <summary>
    /// Walks the children as one flat sequence across the stage objects in order, and only ever
    /// turns children on.
    /// </summary>
    private void updateObjects()
	{
		int currentGameObjectIndex = 0;
		int currentChildIndex = 0;

		for (int i = 0; i <= lastIndex; ++i)
		{
			activateChildIfNotActive(stageGameObjects[currentGameObjectIndex].transform, currentChildIndex++);
			if (currentChildIndex == stageGameObjects[currentGameObjectIndex].transform.childCount)
			{
				currentGameObjectIndex++;
				currentChildIndex = 0;
			}
		}
	}

	private void activateChildIfNotActive(Transform transform, int childIndex)
	{
		if (!transform.GetChild(childIndex).gameObject.activeSelf)
		{
			transform.GetChild(childIndex).gameObject.SetActive(true);
			iTween.ScaleFrom(transform.GetChild(childIndex).gameObject, Vector3.zero, 0.25f);
		}
	}

	private void prepareHashtables()
	{
		parachuteScaleHashtable = new Hashtable ();
		parachuteScaleHashtable.Add ("scale", Vector3.one*0.5f);
		parachuteScaleHashtable.Add ("time", 1.5f);
		parachuteScaleHashtable.Add ("easetype", iTween.EaseType.easeInOutCirc);
        parachuteScaleHashtable.Add ("delay", 2.0f);

        harnessScaleHashtable = new Hashtable();
        harnessScaleHashtable.Add("scale", Vector3.one);
        harnessScaleHashtable.Add("time", 0.25f);
        harnessScaleHashtable.Add("easetype", iTween.EaseType.easeOutBack);
        harnessScaleHashtable.Add("delay", 1.75f);

        lidRotateHashtable = new Hashtable ();
		lidRotateHashtable.Add ("x", 110.0f);
		lidRotateHashtable.Add ("time", 1.5f);
		lidRotateHashtable.Add ("easetype", iTween.EaseType.easeOutBounce);

        boxPositionHashtable = new Hashtable();
        boxPositionHashtable.Add("y", 15.0f);
        boxPositionHashtable.Add("time", 5.0f);
		boxPositionHashtable.Add ("space", Space.World);
        boxPositionHashtable.Add("delay", 3.25f);
        boxPositionHashtable.Add("easetype", iTween.EaseType.easeInSine);
        boxPositionHashtable.Add("oncomplete", "deactivateBox");
        boxPositionHashtable.Add("oncompletetarget", gameObject);
    }

	void deactivateBox()
    {
        boxGameobject.SetActive(false);
    }
}
