using UnityEngine;

// The in-game action buttons: the attack button shows only with the stick-and-button controls.
public class IngameActionPanel : MonoBehaviour
{
    public GameObject attackButton;

    void Start()
    {
        updateLayout();
    }

    public void updateLayout()
    {
        attackButton.SetActive(GameData.Instance.getControlsType() == ControlsType.CONTROLS_STICK_ATTACK_BUTTON);
    }
}
