/*
 * Spawns the enemy death effect prefab, unrotated, at a given position.
 */
using UnityEngine;

public class GdSfx : MonoBehaviour
{
    public void SpawnDeathEffect(Vector3 position)
    {
        Instantiate(App.prefabs.enemyDeathEffect, position, Quaternion.identity);
    }
}
