/*
 * An implementer gives out a RectTransform through its one method, GetSnapParent.
 */
using UnityEngine;

public interface ISnapParent
{
    RectTransform GetSnapParent();
}
