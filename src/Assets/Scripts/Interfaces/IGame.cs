/*
 * Implementers expose pause and resume, with no arguments or return values.
 */
using UnityEngine;

public interface IGame {

    void pauseGame();
    void resumeGame();
}
