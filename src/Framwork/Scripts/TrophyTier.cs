/*
 * Holds a trophy tier's look and token rewards. On every active scene change it reloads the
 * rewards from remote resource attributes keyed by the asset name, with the current values as
 * defaults.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "NewTrophyTier", menuName = "Config/TrophyTier")]
public class TrophyTier : ScriptableObject
{
    public Sprite ClaimedEmblemSprite;
    public Sprite UnclaimedEmblemSprite;
    public string NameId;
    public Color TextColor;
    public Color HeaderColor;
    public int TokensRewarded;
    public int TokensRewardedSecret = 0;

    private void OnEnable()
    {
        SceneManager.activeSceneChanged += updateVariables;
    }

    private void updateVariables()
    {
        string category = "TrophyRoomRewards";
        // An asset named "Gold", for example, reads the key "GoldTokensRewarded" in the
        // "TrophyRoomRewards" category.
        TokensRewarded = SWRVE.GetResourceAttribute<int>(category, name + "TokensRewarded", TokensRewarded);
        TokensRewardedSecret = SWRVE.GetResourceAttribute<int>(category, name + "TokensRewardedSecret", TokensRewardedSecret);
    }
    
    private void updateVariables(Scene arg0, Scene arg1)
    {
        updateVariables();
    }
}
