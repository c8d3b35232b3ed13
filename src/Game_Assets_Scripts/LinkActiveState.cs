/*
 * Mirrors this object's active state onto linkedObjects, skipping null slots. Start copies the
 * current hierarchy state, OnEnable activates them and OnDisable deactivates them.
 */
using UnityEngine;

public class LinkActiveState : MonoBehaviour
{
    public GameObject[] linkedObjects;

    void Start()
    {
        for (int i = 0; i < linkedObjects.Length; i++)
        {
            if (linkedObjects[i] != null)
            {
                // activeInHierarchy is false when any ancestor is inactive, unlike activeSelf.
                linkedObjects[i].SetActive(gameObject.activeInHierarchy);
            }
        }
    }

    void OnEnable()
    {
        for (int i = 0; i < linkedObjects.Length; i++)
        {
            if (linkedObjects[i] != null)
            {
                linkedObjects[i].SetActive(true);
            }
        }
    }

    void OnDisable()
    {
        for (int i = 0; i < linkedObjects.Length; i++)
        {
            if (linkedObjects[i] != null)
            {
                linkedObjects[i].SetActive(false);
            }
        }
    }
}
