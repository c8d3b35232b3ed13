/*
 * Implementers hand out an IGame, giving callers pause and resume access.
 */
using UnityEngine;

public interface IGameController {
    IGame getGame();
}
