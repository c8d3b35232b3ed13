/*
 * Runs a list of boss actions one after another as one action, starting each child when the
 * previous one raises ActionEnded and raising its own ActionEnded after the last. Initialize must
 * run before StartAction.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/SequentialAction")]
public class SequentialAction : BossAction
{
    public List<BossAction> BossActionsSequence;

    private int currentActionIndex;

    GameObject parent;
    GameObject target;

    public SequentialAction()
    {

    }

    public override void Initialize(GameObject self)
    {
        for (int i = 0; i < BossActionsSequence.Count; i++)
        {
            // Each configured entry is replaced by its own instantiated copy.
            BossActionsSequence[i] = GameObject.Instantiate(BossActionsSequence[i]);
            BossActionsSequence[i].Initialize(self);
        }
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        // -1 means no child has started yet, so startNextAction unsubscribes nothing and starts at
        // index 0.
        currentActionIndex = -1;
        this.parent = parent;
        this.target = target;

        startNextAction();
    }

    private void startNextAction()
    {
        if (currentActionIndex != -1)
        {
            BossActionsSequence[currentActionIndex].ActionEnded -= startNextAction;
        }

        // Matches both the last child finishing and an empty list, where Count - 1 is -1, the
        // starting index.
        if (currentActionIndex >= BossActionsSequence.Count - 1)
        {
            callActionEnded();
            return;
        }

        currentActionIndex++;
        BossActionsSequence[currentActionIndex].ActionEnded += startNextAction;
        BossActionsSequence[currentActionIndex].StartAction(parent, target);
    }

    public override void AnimationEvent(string param)
    {
        BossActionsSequence[currentActionIndex].AnimationEvent(param);
    }

    public override void StopAction()
    {
        BossActionsSequence[currentActionIndex].StopAction();
    }
}
