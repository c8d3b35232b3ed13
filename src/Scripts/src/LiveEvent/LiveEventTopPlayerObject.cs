/*
 * Holds the Name and Points text fields of a UI entry and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventTopPlayerObject : MonoBehaviour
{
    public Text Name;
    public Text Points;
}
