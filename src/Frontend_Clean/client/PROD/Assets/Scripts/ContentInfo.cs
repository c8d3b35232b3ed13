/*
 * Stores a LocalizedFromId on a GameObject; AddOrGet reuses an existing component rather than
 * adding a second one.
 */
using UnityEngine;

public class ContentInfo : MonoBehaviour
{
    public string LocalizedFromId;

    public static ContentInfo AddOrGet(GameObject obj)
    {
        ContentInfo ret = obj.GetComponent<ContentInfo>();

        if (ret == null)
            ret = obj.AddComponent<ContentInfo>();

        return ret;
    }
}
