/*
 * Empty receivers, so animation events on this object's clips find a matching method.
 */
using UnityEngine;

public class DummyAnimationEvent : MonoBehaviour
{
    public void AnimationEvent(string param){}

    public void AttackStartEvent(){}

    public void AttackEndEvent(){}
}
