/*
 * Swings the object around its Y axis and slides it along X with two separate sine waves, centred
 * on the pose recorded in Awake.
 */
using UnityEngine;

public class RotateAroundObject : MonoBehaviour
{
    public float rotationSpeed;
    public float maxRotation;

    public float translationSpeed;
    public float maxTranslation;

    Vector3 cachedRot;
    Vector3 cachedPos;


    void Awake()
    {
        cachedRot = new Vector3(this.transform.rotation.eulerAngles.x, this.transform.rotation.eulerAngles.y, this.transform.rotation.eulerAngles.z);
        cachedPos = new Vector3(transform.position.x, transform.position.y, transform.position.z);
    }

    // Update is called once per frame
    void Update()
    {
        // The Y angle is -maxRotation times sin(time times rotationSpeed), replacing the original
        // Y angle. The recorded X and Z angles are kept.
        this.transform.rotation = Quaternion.Euler(cachedRot.x,
                                                   (maxRotation * Mathf.Sin(Time.time * rotationSpeed) * -1),
                                                  cachedRot.z);

        Vector3 vec = new Vector3(cachedPos.x + maxTranslation,
                                    cachedPos.y,
                                    cachedPos.z);

        // The added and subtracted maxTranslation cancel out, so x is cachedPos.x plus
        // maxTranslation times the sine. Example: with maxTranslation 2 the object moves 2 units
        // either side of its start.
        vec.x += (maxTranslation * Mathf.Sin(Time.time * translationSpeed)) - maxTranslation;
        transform.position = vec;
    }
}
