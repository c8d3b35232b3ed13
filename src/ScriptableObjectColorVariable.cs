/*
 * An asset that holds one Color value to share, created from the editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Color Variable", menuName = "Scriptable Object Variables/Color")]
public class ScriptableObjectColorVariable : ScriptableObject
{
    public Color Value;
}
