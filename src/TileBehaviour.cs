/*
 * Each tile takes one from the block count when it is created and gives one back when destroyed.
 * Outside of application quit, destruction also plays a dig effect and, half the time, spawns one
 * or two bats within one unit.
 */
using UnityEngine;
using Bolt;

public class TileBehaviour : MonoBehaviour
{
	private bool quitting;

	void Awake()
	{

		App.game.BlockCount -= 1;
		Application.quitting += OnQuitting;
	}

	private void OnQuitting()
	{
		quitting = true;
	}

	private void OnDestroy()
	{
		Application.quitting -= OnQuitting;
		// Objects destroyed during quit skip the refund, the effect and the bat spawns.
		if (quitting) { return; }

		App.game.BlockCount += 1;
		Instantiate(App.prefabs.digEffect, transform.position, Quaternion.identity);

		//Spawn bats
		if (Random.value > 0.5f)
		{
			Vector2 position = transform.position;
			// The integer Random.Range excludes its maximum, so this yields 1 or 2.
			int numberOfSpawns = Random.Range(1, 3);
			for (int i = 1; i <= numberOfSpawns; i++)
			{
				Vector3 spawnPos = new Vector3(position.x + Random.Range(-1f, 1f), position.y + Random.Range(-1f, 1f),0f);
				BoltNetwork.Instantiate(BoltPrefabs.BatEnemy, spawnPos, Quaternion.identity);
			}
		}
	}
}
