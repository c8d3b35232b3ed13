using UnityEngine;

/*
 * Callback delegate for reactions to be called when object was attacked
 */
public delegate void AttackedCallback(GameObject attacker);
