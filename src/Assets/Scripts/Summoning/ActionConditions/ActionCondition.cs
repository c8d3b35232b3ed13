/*
 * Base for asset-configured gates: Init once, query IsConditionMet, then report ActionUsed.
 */
using UnityEngine;

public abstract class ActionCondition : ScriptableObject
{
  public virtual void Init(GameObject self) { }

  public abstract bool IsConditionMet(GameObject self);

  public virtual void ActionUsed() { }
}
