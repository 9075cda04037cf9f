/*
 * Declares input axis names plus enemy-death and reset-to-position contracts.
 */
using UnityEngine;

public enum Axis
{
	Vertical,
	Horizontal,
	Jump,
	Dig,
	Throw,
    Do,
    Menu
}

public interface IEnemy
{
    void Die();
}

public interface IResettable
{
    void Reset(Vector3 where);
}
