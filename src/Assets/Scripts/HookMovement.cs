/*
 * A hook line that grows out from a parent object and then pulls back in. StartSpreading records
 * the parent and direction and starts the spread phase. Each Update then adds one LineRenderer
 * point until spreadingDuration passes or a trigger hit starts shrinking. Shrinking trims the
 * point count over shrinkingDuration and then deactivates the object. FixedUpdate keeps the hook
 * beside the parent and moves the box collider to the newest point, so trigger hits happen at the
 * tip. Touching the Player raises OnPlayerGrab once per spread. The Set methods must be called
 * while the hook is idle.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[RequireComponent(typeof(BoxCollider))]
public class HookMovement : MonoBehaviour {

    public System.Action<LineRenderer> OnPlayerGrab;

    private float spreadingDistance;
    private float spreadingDuration;
    private float shrinkingDuration;
    private float grabDistance;

    private LineRenderer lineRenderer;
    private BoxCollider boxCollider;

    private GameObject parent;
    private Vector3 movementVector;

    private int endNum;
    private int stopNum;

    private bool isSpreading;
    private bool isShrinking;

    private float startTimestamp;

    private bool isPulling;

    private void Awake() {
        lineRenderer = GetComponent(typeof(LineRenderer)) as LineRenderer;
        boxCollider = GetComponent(typeof(BoxCollider)) as BoxCollider;
    }

    void FixedUpdate() {
        setTransformPositionAndRotation();
        setColliderPosition();
    }

    private void Update() {
        if (isSpreading) {
            spread();
        }
        if (isShrinking) {
            shrink();
        }
    }

    private void spread() {
        if (Time.time - startTimestamp >= spreadingDuration) {
            startShrinking();
        } else {
            lineRenderer.positionCount++;
            // The x offset swings with sin(time*10) and grows with the point count, so the wobble
            // widens toward the tip. The z value is the elapsed fraction of spreadingDuration
            // applied to spreadingDistance, so halfway through it sits at half the distance.
            lineRenderer.SetPosition(lineRenderer.positionCount - 1, new Vector3(Mathf.Sin(Time.time * 10) * lineRenderer.positionCount * 0.1f, 0.5f,
                Mathf.Lerp(0, spreadingDistance, (Time.time - startTimestamp) / spreadingDuration)));
        }
    }

    private void shrink() {
        if (Time.time - startTimestamp >= shrinkingDuration) {
            lineRenderer.positionCount = 0;
            isShrinking = false;
            gameObject.SetActive(false);
        } else {
            // Interpolates the visible point count from endNum down to stopNum. For example, with
            // endNum 40, stopNum 5 and half the time gone, Mathf.RoundToInt(22.5) gives 22 points.
            int newNum = Mathf.RoundToInt(Mathf.Lerp(endNum, stopNum, (Time.time - startTimestamp) / shrinkingDuration));
            if (lineRenderer.positionCount != newNum && newNum >= 0) {
                lineRenderer.positionCount = newNum;
            }
        }
    }

    private void startShrinking() {
        startTimestamp = Time.time;
        endNum = lineRenderer.positionCount;
        // The endNum factors cancel, so stopNum is grabDistance rounded to a whole point count. A
        // grabDistance of 4.6 keeps 5 points.
        stopNum = Mathf.RoundToInt(endNum * grabDistance / endNum);
        isSpreading = false;
        isShrinking = true;
    }

    private void setTransformPositionAndRotation() {
        // Places the hook at the parent plus twice movementVector, with y fixed at 0.5. It faces
        // along movementVector on that level plane.
        Vector3 newPosition = parent.transform.position + movementVector * 2;
        newPosition.y = 0.5f;
        transform.position = newPosition;
        Vector3 lookAtPosition = newPosition + movementVector;
        lookAtPosition.y = newPosition.y;
        transform.LookAt(lookAtPosition);
    }

    private void setColliderPosition() {
        // With no points yet there is no tip, so the collider keeps its last center.
        if (lineRenderer.positionCount > 0) {
            boxCollider.center = lineRenderer.GetPosition(lineRenderer.positionCount - 1);
        }
    }

    public void StartSpreading(GameObject parent, Vector3 movementVector) {
        this.movementVector = movementVector;
        movementVector.y = 0.5f;
        this.parent = parent;
        setTransformPositionAndRotation();

        startTimestamp = Time.time;
        lineRenderer.positionCount = 0;
        isSpreading = true;
        // Clearing isPulling lets the grab callback fire again on this new spread.
        isPulling = false;
    }

    public void SetSpreadingDuration(float duration) {
        // Each setter ignores the change and logs a warning while a spread or shrink is running,
        // so timing values stay fixed for the whole cycle.
        if (isSpreading || isShrinking) {
            Debug.LogWarning("Don't change values while script is spreading or shrinking line");
            return;
        }
        spreadingDuration = duration;
    }

    public void SetShrinkingDuration(float duration) {
        if (isSpreading || isShrinking) {
            Debug.LogWarning("Don't change values while script is spreading or shrinking line");
            return;
        }
        shrinkingDuration = duration;
    }

    public void SetSpreadingDistance(float distance) {
        if (isSpreading || isShrinking) {
            Debug.LogWarning("Don't change values while script is spreading or shrinking line");
            return;
        }
        spreadingDistance = distance;
    }

    public void SetGrabDistance(float distance) {
        if (isSpreading || isShrinking) {
            Debug.LogWarning("Don't change values while script is spreading or shrinking line");
            return;
        }
        grabDistance = distance;
    }

    private void OnTriggerEnter(Collider collider) {
        if (collider.tag == "Player" && !isPulling) {
            OnPlayerGrab?.Invoke(lineRenderer);
            isPulling = true;
        }
        // Any trigger not tagged Enemy or Bullet, including the Player, ends the spread early. The
        // shrink starts from the current point count.
        if (isSpreading && !isShrinking && !collider.tag.Equals("Enemy") && !collider.tag.Equals("Bullet")) {
            startShrinking();
        }
    }

}
