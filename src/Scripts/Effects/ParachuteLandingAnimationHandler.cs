/*
 * Plays the player's parachute landing once, on Start. It attaches the parachute model to the
 * spine bone, triggers the landing animation, moves the action-shot camera and disables the attack
 * and slot buttons. A coroutine then restores the health bar, grounds the animator, removes the
 * parachute and this component, and re-enables the buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParachuteLandingAnimationHandler : MonoBehaviour
{

    private GameObject parachute;
    private Animator playerAnimator;
    private HealthHandler healthHandler;
    private Button attackButton;
    // Use this for initialization
    public void Start()
    {
        playerAnimator = GetComponent<Animator>();
        healthHandler = GetComponent<HealthHandler>();

        GameObject spine = Utils.findGameObjectRecursively(transform, "Spine_03");
        parachute = Instantiate(Resources.Load("ParachuteLandingAnimation"), spine.transform) as GameObject;

        // AlwaysAnimate keeps the landing animation playing even while the player is off-screen.
        playerAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        playerAnimator.SetTrigger("Land");

        playerAnimator.SetBool("isGrounded", false);

        GameObject actionShotCamera = LevelController.Instance.actionShotCamera;
        // Places the camera 15 units behind the player on x and z and keeps its own height.
        actionShotCamera.transform.position = new Vector3(transform.position.x - 15, actionShotCamera.transform.position.y, transform.position.z - 15);
        StartCoroutine(cleanupAfterAnimation());
        attackButton = GameObject.Find("AttackButton").GetComponent<Button>();
        attackButton.interactable = false;
        // Slot indices 0 to 2 are disabled here and re-enabled in cleanupAfterAnimation.
        for (int i = 0; i < 3; i++)
        {
            LevelController.Instance.getSlot(i).setButtonInteractable(false);
        }
    }

    System.Collections.IEnumerator cleanupAfterAnimation()
    {
        yield return new WaitForSeconds(2);
        iTween.ScaleTo(healthHandler.healthBarRoot, Vector3.one, 1);
        LevelController.Instance.actionShotCamera.SetActive(false);
        playerAnimator.SetBool("isGrounded", true);
        yield return new WaitForSeconds(1);
        Destroy(parachute);
        // Destroy takes effect at the end of the frame, so the button re-enabling below still
        // runs.
        Destroy(this);
        attackButton.interactable = true;
        for (int i = 0; i < 3; i++)
        {
            LevelController.Instance.getSlot(i).setButtonInteractable(true);
        }
    }
}
