/*
 * Switches the main menu between panels. Start shows the initial panel without animation and
 * registers it as the root window. ChangeActivePanel hides every other listed panel, resets the
 * top bar and shows the new one. It tells MenuStateManager to stop its pending popup coroutine,
 * which Start looks up on the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuPanelsManager : MonoBehaviour
{
    /// <summary>
    /// Set only by Start and ChangeActivePanel, so it is null until Start has run.
    /// </summary>
    public MenuPanel currentActivePanel { get; private set; }

    public GameObject MainMenuBG;

    public List<MenuPanel> MenuPanels;
    public MenuPanel InitialMenuPanel;
    private MenuStateManager menuStateManager;

    /// <summary>
    /// Panels other than InitialMenuPanel are not hidden here, so they must start hidden in the
    /// scene.
    /// </summary>
    public void Start()
    {
        currentActivePanel = InitialMenuPanel;
        currentActivePanel.ShowWithoutAnimation();
        GameData.Instance.setRootWindowOnStack(currentActivePanel.gameObject);

        GameData.Instance.FadeInGlobalVolume();

        if (menuStateManager == null)
        {
            menuStateManager = GetComponent<MenuStateManager>();
        }
    }

    public void ChangeActivePanel(MenuPanel activePanel)
    {
        int a;

		// The root window and the log calls below run even when the panel is already active; only
		// the switch itself is skipped.
		GameData.Instance.setRootWindowOnStack(activePanel.gameObject);

		if (currentActivePanel != activePanel)
        {
            if (menuStateManager != null)
            {
                // Stops an offer or rate popup that is still waiting for the shop so it does not
                // open over the new panel.
                menuStateManager.StopPopupsCoroutine();
            }

            for (a = 0; a < MenuPanels.Count; a++)
            {
                if (MenuPanels[a] != activePanel)
                {
                    MenuPanels[a].Hide();
                }
            }

            GameData.Instance.setTopBarUpgradedXp(0);
            GameData.Instance.setTopBarAfterClosedUpgrade();

            activePanel.Show();

            currentActivePanel = activePanel;

            // The background stays hidden on the initial panel and shows on every other panel.
            bool shouldBeActive = currentActivePanel != InitialMenuPanel;
            MainMenuBG.SetActive(shouldBeActive);
        }

        CrashlyticsHelper.Log("Player navigates to " + activePanel.name);
        CrashlyticsHelper.SetKeyValue("Active_Panel", activePanel.name);
    }
}
