/*
 * Debug buttons that change GameData progress directly. Reset and level unlocks go back to the
 * main menu. Ending the game or completing missions first resumes the pause screen and hides this
 * canvas, then calls LevelController.
 */
using UnityEngine;

public class DebugCanvasHandler : MonoBehaviour
{
    public PauseScreenHandler pauseScreen;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void resetProgress()
    {
        GameData.Instance.resetPlayerProgress();
        TransitionManager.Instance.transitionTo("MainMenu");
    }

    public void unlockLevels(int levels)
    {
        // Sets the completed count from the highest completed level: highest 4 with levels 3 gives
        // 8.
        GameData.Instance.setCompletedLevels(
            GameData.Instance.getHighestCompletedLevel() + levels + 1);
        TransitionManager.Instance.transitionTo("MainMenu");
    }

    public void addCoins(int value)
    {
        GameData.Instance.addCoins(value, "Debug", true);
    }

    public void levelUp()
    {
        // Adds exactly the XP still missing, so the player reaches the next level.
        GameData.Instance.addXp(GameData.Instance.getRemainingXpToLevelUp());
    }

    public void debugEndGame(bool success)
    {
        pauseScreen.debugResumeGame();

        gameObject.SetActive(false);
        LevelController.Instance.debugEndGame(success);
    }

    public void completeMissions()
    {
        pauseScreen.debugResumeGame();

        gameObject.SetActive(false);
        LevelController.Instance.completeMission();
    }
}
