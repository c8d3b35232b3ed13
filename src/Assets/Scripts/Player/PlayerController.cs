/*
 * Switches the player's control on and off through its TapToMove and AttackHandler components,
 * each touched only if present, and raises PlayerEnabled or PlayerDisabled after each switch.
 * setShowingEndResults(true) disables the player and sets a flag that makes enablePlayer do
 * nothing until respawnPlayer or setShowingEndResults(false) clears it. Each frame, Update can
 * hand the attack handler the closest target, and LateUpdate turns the player toward it while
 * firing.
 */
using System;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public GameObject heldGun;

    public event Action PlayerEnabled;
    public event Action PlayerDisabled;

    /// <summary>
    /// When set, Update asks for the closest target on every frame that the attack handler has none
    /// and may attack.
    /// </summary>
    private bool _autoTargeting;
    private bool _showingEndResults;

    // Stops the player's movement and attacks; stopAnimation also halts the character at once.
    public void disablePlayer(bool stopAnimation = true)
    {
        TapToMove movement = GetComponent<TapToMove>();
        if (movement)
        {
            movement.setEnabled(false);
            if (stopAnimation)
            {
                movement.stop();
            }
        }

        AttackHandler attackHandler = GetComponent<AttackHandler>();
        if (attackHandler)
        {
            attackHandler.preventAttacks = true;
            // Clearing the target also stops LateUpdate from turning the player toward it.
            attackHandler.setTarget(null);
        }

        if (PlayerDisabled != null)
        {
            PlayerDisabled();
        }
    }

    public void enablePlayer()
    {
        if (_showingEndResults)
        {
            return;
        }

        TapToMove movement = GetComponent<TapToMove>();
        if (movement)
        {
            movement.setEnabled(true);
        }

        AttackHandler attackHandler = GetComponent<AttackHandler>();
        if (attackHandler)
        {
            attackHandler.preventAttacks = false;
        }

        if (PlayerEnabled != null)
        {
            PlayerEnabled();
        }
    }

    public void respawnPlayer(Vector3 position)
    {
        // Cleared before enablePlayer runs, otherwise its early return would leave the respawned
        // player disabled.
        _showingEndResults = false;
        transform.position = position;
        gameObject.SetActive(true);

        HealthHandler healthHandler = GetComponent<HealthHandler>();
        healthHandler.reset();

        enablePlayer();
    }

    public void setAutoTargeting(bool enable)
    {
        _autoTargeting = enable;
    }

    public void setShowingEndResults(bool showing)
    {
        _showingEndResults = showing;
        if (showing)
        {
            disablePlayer(true);
        }
    }

    void Update()
    {
        AttackHandler attackHandler = GetComponent<AttackHandler>();
        // preventAttacks, set by disablePlayer, stops retargeting; an existing target is kept
        // rather than swapped for a closer one.
        if (_autoTargeting && !_showingEndResults && attackHandler && !attackHandler.preventAttacks && attackHandler.getTarget() == null)
        {
            attackHandler.setClosestTarget();
        }
    }

    // The player turns to the target it fires at, whichever way it walks: the shotgun's and machine gun's spread is aimed along its forward.
    void LateUpdate()
    {
        AttackHandler attackHandler = GetComponent<AttackHandler>();
        if (attackHandler && attackHandler.isFiring() && attackHandler.getTarget() != null)
        {
            Vector3 toTarget = attackHandler.getTarget().transform.position - transform.position;
            // Flattened so the turn is only around the vertical axis; a target straight above or
            // below gives zero and the facing is kept.
            toTarget.y = 0f;
            if (toTarget != Vector3.zero)
            {
                transform.forward = toTarget;
            }
        }
    }
}
