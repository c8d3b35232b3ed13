using System.Collections.Generic;
using UnityEngine;

public class ObjectiveCircle : MonoBehaviour
{
    private float _radius;

    private bool _enabled = true;

    // true while the circle is enabled and a living player stands in it
    public bool isActivated()
    {
        if (!_enabled || !gameObject.activeInHierarchy)
        {
            return false;
        }

        List<GameObject> players = LevelController.Instance.getPlayers();
        for (int i = 0; i < players.Count; i++)
        {
            HealthHandler health = players[i].GetComponent<HealthHandler>();
            if ((health == null || !health.isDead()) &&
                (players[i].transform.position - transform.position).sqrMagnitude <= _radius * _radius)
            {
                return true;
            }
        }
        return false;
    }

    public void Shrink(float newRadius)
    {
        _radius = newRadius;
    }

    public void SetEnableCircle(bool enable)
    {
        _enabled = enable;
    }
}
