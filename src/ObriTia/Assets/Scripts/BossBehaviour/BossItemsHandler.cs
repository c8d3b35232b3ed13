/*
 * Looks up GameObjects by string id in an inspector-set list. GetItem returns null when no id
 * matches, because Find yields a default Item.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossItemsHandler : MonoBehaviour
{
    [System.Serializable]
    public struct Item
    {
        public string id;
        public GameObject item;
    }

    public List<Item> items;

    public bool HasItem(string id)
    {
        return items.Exists(x => x.id.Equals(id));
    }

    public GameObject GetItem(string id)
    {
        return items.Find(x => x.id.Equals(id)).item;
    }
}
