using UnityEngine;

[CreateAssetMenu(fileName = "BossFightsGenerator", menuName = "Config/Galaxy/BossFightsGenerator")]
public class BossFightsGenerator : ScriptableObject
{
}
