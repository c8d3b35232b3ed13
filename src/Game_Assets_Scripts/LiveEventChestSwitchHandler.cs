/*
 * Shows or hides individual chest objects. Indexes in the upper half of Chests also pose a
 * matching ChestsOpened entry by sampling its animation at a stored time. All chests are hidden on
 * Start and on disable.
 */
using UnityEngine;

public class LiveEventChestSwitchHandler : MonoBehaviour
{
    public GameObject[] Chests;
    public GameObject[] ChestsOpened;
    public float[] ChestsOpenedTimePoints;
    public string[] Ids;
    public Texture[] RenderTextures;

    public void SetChest(int Index, bool State)
    {
        Chests[Index].SetActive(State);
        
        // Uses integer half; for example, with 6 chests, index 4 maps to ChestsOpened[1] and its
        // time point.
        if(Index >= Chests.Length / 2)
        {
            int ss = Index - Chests.Length / 2;
            Animation anim = ChestsOpened[ss].GetComponent<Animation>();
            
            anim.clip.SampleAnimation(ChestsOpened[ss], ChestsOpenedTimePoints[ss]);
        }
    }

    public int SetChestByName(string Name, bool State)
    {
        // Matches case-insensitive substrings; the first hit wins and its index is returned,
        // otherwise -1.
        for (int i = 0; i < Ids.Length; i++)
        {
            if (Ids[i].ToLower().Contains(Name.ToLower()))
            {
                SetChest(i, State);
                return i;
            }
        }
        return -1;
    }

    public void HideAllChests()
    {
        for (int i = 0; i < Chests.Length; i++)
        {
            Chests[i].SetActive(false);
        }
    }

    public void OnDisable()
    {
        HideAllChests();
    }

    public void Start()
    {
        HideAllChests();
    }
}
