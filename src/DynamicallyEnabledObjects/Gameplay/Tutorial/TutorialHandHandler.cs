/*
 * Positions a 3D tutorial hand, seen by its own camera, over a world point or a UI element by
 * projecting through viewport coordinates. World targets are remembered and re-projected every
 * LateUpdate so the hand follows camera motion; UI placements and tweens clear that target so
 * LateUpdate does not override them.
 */
using UnityEngine;

public class TutorialHandHandler : MonoBehaviour
{
    public Camera uiCamera;
    public Camera handCam;
    public GameObject handRoot;
    public GameObject handModel;
    public Vector3 handOffset;

    private Vector3? _worldPosition;

    public void setWorldPosition(Vector3 pos)
    {
        handModel.SetActive(true);

        _worldPosition = pos;

        Vector3 viewportPoint = CameraMain.main.WorldToViewportPoint(pos);
        handRoot.transform.position = handCam.ViewportToWorldPoint(viewportPoint) + handOffset;
    }

    public void setUIPosition(GameObject uiItem, bool hideHand)
    {
        handModel.SetActive(true);
        _worldPosition = null;

        if (hideHand)
        {
            handRoot.SetActive(false);
        }
        else
        {
            handRoot.SetActive(true);
        }

        handRoot.transform.position = getTargetPosition(uiItem) + handOffset;
    }

	public void TweenUIPosition( GameObject uiTargetItem, Vector2 relativeOffset )
	{
		_worldPosition = null;
		// World tracking is cleared first so LateUpdate does not fight the 0.3 second tween.
		iTween.MoveTo( handRoot, iTween.Hash(
				"position", getTargetPosition( uiTargetItem, relativeOffset ) + handOffset,
				"easeType", iTween.EaseType.easeOutSine, "time", 0.3f ) );
	}

	private Vector3 getTargetPosition( GameObject uiTargetItem )
	{
		return getTargetPosition( uiTargetItem, Vector2.zero );
	}

	private Vector3 getTargetPosition( GameObject uiTargetItem, Vector2 relativeOffset )
    {
		RectTransform targetRectTF = uiTargetItem.GetComponent<RectTransform>();
		// The relative offset scales with the rect size: a 200x100 rect with offset (0.5, -1)
		// moves the point 100 right and 100 down from the rect's center, in local units.
		Vector2 offset = new Vector2( targetRectTF.rect.size.x * relativeOffset.x, targetRectTF.rect.size.y * relativeOffset.y );
        Vector3 viewportPoint = this.uiCamera.WorldToViewportPoint(targetRectTF.TransformPoint(targetRectTF.rect.center + offset));

        return handCam.ViewportToWorldPoint(viewportPoint);
    }

    public void playDoubleTap()
    {
        this.handRoot.GetComponent<Animator>().Play("IDLE_DOUBLE_TAP");
    }

    protected virtual void LateUpdate()
    {
        // make sure the target world position is recalculated after is been set.
        // this handler can be overriden by other scripts for immediate updates
        // right after the position is set.
        if (_worldPosition.HasValue)
            this.setWorldPosition(_worldPosition.Value);
    }
}
