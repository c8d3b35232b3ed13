/*
 * Pairs a boss action with a selection weight and a list of conditions. BossBehaviour initializes
 * the container once, checks that all conditions hold, and notifies the conditions each time the
 * action is used.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BossActionContainer
{
    public BossAction BossAction;
    public float Frequency = 1;
    public List<ActionCondition> ActionConditions = new List<ActionCondition>();

    public void Initialize(GameObject self)
    {
        BossAction.Initialize(self);
        initConditions(self);
    }

    private void initConditions(GameObject self)
    {
        for(int i =0; i < ActionConditions.Count; i++)
        {
            // Each condition is cloned before Init, so per-boss state is not written into the
            // shared condition assets.
            ActionConditions[i] = Object.Instantiate(ActionConditions[i]);
            ActionConditions[i].Init(self);
        }
    }

    public void NotifyConditions()
    {
        for (int i = 0; i < ActionConditions.Count; i++)
        {
            ActionConditions[i].ActionUsed();
        }
    }

    /// <summary>
    /// An empty condition list counts as met.
    /// </summary>
    public bool AreAllConditionsMet(GameObject self)
    {
        for (int i = 0; i < ActionConditions.Count; i++)
        {
            if (!ActionConditions[i].IsConditionMet(self))
            {
                return false;
            }
        }
        return true;
    }
}
