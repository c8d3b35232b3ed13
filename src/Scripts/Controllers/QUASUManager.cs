/*
 * Removes its own GameObject as soon as the component wakes.
 */
using UnityEngine;

public class QUASUManager : MonoBehaviour {
    void Awake() {
        Destroy(this.gameObject);
    }
}
