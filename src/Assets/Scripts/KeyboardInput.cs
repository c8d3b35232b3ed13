using UnityEngine;
using UnityEngine.UI;
using SafeAreaHelper;

/// <summary>
/// Holds Inspector references to the three skill buttons and the attack button.
/// </summary>
public class KeyboardInput : MonoBehaviour {

	public Button FirstSkillAction;
	public Button SecondSkillAction;
	public Button ThirdSkillAction;
	public Button AttackButton;

    // Update is called once per frame
    void Update()
    {
    }
}
