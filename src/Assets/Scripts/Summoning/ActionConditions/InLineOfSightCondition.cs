using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/InLineOfSightCondition")]
public class InLineOfSightCondition : ActionCondition
{
  public override bool IsConditionMet(GameObject self)
  {
    GameObject player = LevelController.Instance.player;

    GameObject summonedMech = self;

    var mechPos = summonedMech.transform.position;
    var playerPos = player.transform.position;

    // Set the spawning height to a meaningful height
    mechPos.y = playerPos.y = 2f;

    // Get the ray to other object
    var rayToPlayer = playerPos - mechPos;

    // Calculate the distance to the player
    var distanceToPlayer = Vector3.Distance(playerPos, mechPos) - 2;

    // Obtains all the objects
    RaycastHit[] hits = new RaycastHit[3];
    // Only the first 3 hits are stored. RaycastNonAlloc returns hits in no guaranteed order, so
    // every stored hit is checked.
    var hitCount = Physics.RaycastNonAlloc(mechPos, rayToPlayer, hits, distanceToPlayer);

    // Any hit that is neither the mech nor the player blocks the action. With no hits, or when the
    // two are within 2 units, the check passes.
    if (distanceToPlayer > 0 && hitCount > 0)
    {

      // Check if we hit any other object. if there areobjects behind player or the mech, the mech isn't supposed to spawn
      for (int i = 0; i < hitCount; i++)
      {
        if (hits[i].transform.gameObject != summonedMech && hits[i].transform.gameObject != player)
        {
          return false;
        }
      }
    }

    return true;
  }
}
