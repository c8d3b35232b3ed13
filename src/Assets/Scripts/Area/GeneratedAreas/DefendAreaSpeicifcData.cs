/*
 * Serializable struct holding one float, the defend duration, for inspector editing.
 */
using UnityEngine;

[System.Serializable]
public struct DefendAreaSpeicifcData
{
    public float DefendTime;
}
