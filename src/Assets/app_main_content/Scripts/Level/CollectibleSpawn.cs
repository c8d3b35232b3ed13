/*
 * Scatters copies of this object in a ring around a given center on the horizontal plane, each at
 * a random distance between minDistance and maxDistance, and parents them under a container.
 */
using UnityEngine;

public class CollectibleSpawn : MonoBehaviour
{
	//--------------------------------------------------------------------------------------------------------------
	public int minSpawnCount, maxSpawnCount;
	public float minDistance, maxDistance;
	//--------------------------------------------------------------------------------------------------------------
	void Start()
    {
		
    }
	//--------------------------------------------------------------------------------------------------------------
	public void spawnCollectibles(Transform container, Vector3 center)
    {
		// Random.Range with ints excludes the upper bound, hence the +1, so maxSpawnCount itself
		// can be picked.
		int count = Random.Range(minSpawnCount, maxSpawnCount + 1);
		float angle = 360 / count;
		float randomAngleOffset = Random.value * angle;
		
		for(int i = 0; i < count; i++)
        {
			// Example: count 4 gives 90-degree steps, all shifted by one random offset below 90;
			// Vector3.forward is rotated about the up axis by that angle and then scaled.
			Vector3 position = center + Quaternion.AngleAxis(angle * i + randomAngleOffset, Vector3.up) * Vector3.forward * Random.Range(minDistance, maxDistance);
			GameObject obj = Instantiate(gameObject, position, transform.rotation) as GameObject;
			obj.transform.SetParent(container, true);
        }
	}
	//--------------------------------------------------------------------------------------------------------------
}
