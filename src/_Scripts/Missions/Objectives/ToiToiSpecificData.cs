using UnityEngine;

[System.Serializable]
public struct ToiToiSpecificData
{
    public GameObject ToiToi;
    public int BandagesToPick;
    public GameObject BandagePrefab;
    public Transform SpawnTransform;
}
