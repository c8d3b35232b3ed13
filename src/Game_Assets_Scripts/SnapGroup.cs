/*
 * Keeps a trophy either inside this rect or centred on an external snap area by comparing world
 * corners each frame. While this rect reaches more than one unit past both edges of the snap area,
 * the trophy is reparented there and centred. Otherwise it returns to parent and is clamped into
 * this rect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SnapGroup : MonoBehaviour
{
    public ISnapParent snapParent;

    public RectTransform parent;
    public RectTransform trophy;

    /// <summary>
    /// True while the trophy sits under the snap parent, so reparenting happens once per change
    /// rather than every frame.
    /// </summary>
    private bool snapToCenter = false;
    private RectTransform rect;
    private Vector3[] cornersSnapParent = new Vector3[4];

    void Awake() {
        rect = GetComponent<RectTransform>();
        correctRewardPosition();
    }

    // Update is called once per frame
    void Update() {
        snapTrophyToCenter();
    }

    private void snapTrophyToCenter() {
        if (snapParent != null) {
            Vector3[] cornersRewardsList = new Vector3[4];
            rect.GetWorldCorners(cornersRewardsList);
            snapParent.GetSnapParent().GetWorldCorners(cornersSnapParent);

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 2
            // gives the top edge and index 0 the bottom.
            if (!snapToCenter && cornersRewardsList[2].y > cornersSnapParent[2].y + 1 && cornersRewardsList[0].y < cornersSnapParent[0].y - 1) {
                trophy.transform.SetParent(snapParent.GetSnapParent());
                trophy.transform.position = snapParent.GetSnapParent().position;
                snapParent.GetSnapParent().sizeDelta = trophy.sizeDelta;
                snapToCenter = true;
            } else if (snapToCenter) {
                if (!(cornersRewardsList[2].y > cornersSnapParent[2].y + 1 && cornersRewardsList[0].y < cornersSnapParent[0].y - 1)) {
                    trophy.transform.SetParent(parent);
                    correctRewardPosition();
                    snapToCenter = false;
                }
            }
        }

    }

    private void correctRewardPosition() {
        Vector3[] cornersRewardsList = new Vector3[4];
        trophy.GetWorldCorners(cornersRewardsList);

        Vector3[] cornersRewardsParent = new Vector3[4];
        rect.GetWorldCorners(cornersRewardsParent);


        if (cornersRewardsList[2].y > cornersRewardsParent[2].y) {
            // Moves the pivot, not the edge, 2 units inside; for example, a rect top at y 100 puts
            // the trophy at y 98. The bottom check runs afterwards and wins if both apply.
            trophy.position = new Vector3(trophy.position.x, cornersRewardsParent[2].y - 2, trophy.position.z);
        }

        if (cornersRewardsList[0].y < cornersRewardsParent[0].y) {
            trophy.position = new Vector3(trophy.position.x, cornersRewardsParent[0].y + 2, trophy.position.z);
        }
    }
}
