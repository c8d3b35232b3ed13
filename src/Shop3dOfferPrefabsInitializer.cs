/*
 * For each offer item, finds the first 3D element whose Name matches the item, loads its prefab
 * from Resources, spawns it under the spawn point with the same index, and scales it evenly by the
 * element's Scale. Items with no match leave their spawn point empty. SpawnPoints needs at least
 * as many entries as there are items.
 */
using UnityEngine;
using System.Collections.Generic;

public class Shop3dOfferPrefabsInitializer : MonoBehaviour
{
    public List<Shop3DOfferElement> Offer3DElements;
    public List<Transform> SpawnPoints;



    public void SetOffer(ShopOffer offer)
    {
        for (int i = 0; i < offer.ShopItems.Count; i++)
        {
            string offerName = offer.ShopItems[i].name;

            for (int y = 0; y < Offer3DElements.Count; y++)
            {
                if (Offer3DElements[y].Name.Equals(offerName))
                {
                    // The prefab path is read by Resources.Load, so it is relative to a Resources
                    // folder.
                    GameObject prefab = Instantiate(Resources.Load(Offer3DElements[y].PrefabPath), SpawnPoints[i]) as GameObject;
                    prefab.transform.localScale = Vector3.one * Offer3DElements[y].Scale;
                    break;
                }
            }
        }
    }
}
