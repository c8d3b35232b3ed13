/*
 * Implementers take an integer number through SetNumber; nothing else is required.
 */
using UnityEngine;

public interface IBulletOfGroup {

    void SetNumber(int number);
}
