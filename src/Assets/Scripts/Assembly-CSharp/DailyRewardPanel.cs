using UnityEngine;

public class DailyRewardPanel : MonoBehaviour
{
    // focuses the tile of the given day (the tiles are the panel's children, in day order)
    public void SelectDay(int day)
    {
        DailyRewardTile[] tiles = GetComponentsInChildren<DailyRewardTile>(true);
        for (int i = 0; i < tiles.Length; i++)
        {
            tiles[i].Selected(i == day);
        }
    }
}
