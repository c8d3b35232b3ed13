using System.Collections;
using UnityEngine;

public class ItemBeacon : MonoBehaviour
{
    // shows where a dropped item lands, until it lands after the given delay
    public void init(float delay)
    {
        gameObject.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(hideAfter(delay));
    }

    IEnumerator hideAfter(float delay)
    {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
    }
}
