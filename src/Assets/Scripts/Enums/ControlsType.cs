/*
 * Three control schemes; CONTROLS_TAP is zero, the default when unset.
 */
using UnityEngine;

public enum ControlsType
{
    CONTROLS_TAP,
    CONTROLS_STICK_ATTACK_BUTTON,
    CONTROLS_STICK_AUTO_ATTACK
}
