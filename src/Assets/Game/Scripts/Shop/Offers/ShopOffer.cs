/*
 * Serializable shop offer definition: product suffix, display name, discount, 3D prefab name,
 * granted shop items and optional achievement offer ID.
 */
using System.Collections.Generic;

[System.Serializable]
public class ShopOffer
{
    /// <summary>
    /// Hidden in the Inspector because ShopOffersManager.Awake fills it from ProductSuffix for
    /// listed offers; generated offers set it directly.
    /// </summary>
    [UnityEngine.HideInInspector]
    public string TransactionIdSuffix;
    public suffix ProductSuffix;
    public string Name;
    [UnityEngine.HideInInspector]
    public int DiscountPercentage;
    public string Rendered3DPrefabName;
    public List<ShopItem> ShopItems = new List<ShopItem>();
    public string AchievementOfferId;
}
