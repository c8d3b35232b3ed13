using UnityEngine;

public class CheckObjectYPositionAndReset: MonoBehaviour
{
    public float YPositionToResetBelow;//the object Y position under which the following object will be Reset
    public Vector3 PositionToResetTo = new Vector3(0.0f, 0.0f, 0.0f);//position for the

    void Start()
    {
    }

    /// <summary>
    /// Checked every physics step against local position, so both values are in parent space.
    /// </summary>
    void FixedUpdate()
    {
        //using the local position becasue the object is attatch to it's parent object created already
        if (gameObject.transform.localPosition.y < YPositionToResetBelow)
        {
            gameObject.transform.localPosition = PositionToResetTo;
        }
    }
}
