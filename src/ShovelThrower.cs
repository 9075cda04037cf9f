/*
 * The held shovel's sprite doubles as the loaded flag. Throw hides it and optionally spawns a
 * projectile, and Reload shows it again with a collect effect.
 */
using UnityEngine;
using Bolt;

public class ShovelThrower : MonoBehaviour
{
	private SpriteRenderer rend;
	public float shootForce;

	private void Start()
	{
		rend = GetComponent<SpriteRenderer>();
	}

	public ShovelProjectile Throw(bool spawnProjectile, DiggerBehaviour digger)
	{
		// Returns null when the shovel is already thrown. Without spawnProjectile it still hides
		// the sprite and returns null.
		if (!rend.enabled)
		{
			return null;
		}
		rend.enabled = false;
		if (!spawnProjectile)
		{
			return null;
		}
		BoltEntity e = BoltNetwork.Instantiate(App.prefabs.shovelProjectile);
		// With a parent x scale of 1 this is (-1, 0.5) normalised, about (-0.894, 0.447); a scale
		// of -1 mirrors it to the right.
		Vector2 dir = (Vector2.up * 0.5f - Vector2.right * transform.parent.localScale.x).normalized;
		ShovelProjectile shovelProjectile = e.GetComponent<ShovelProjectile>();
		shovelProjectile.Shoot(dir * shootForce);
		shovelProjectile.digger = digger;
		// Shoot was called first, so ControlGained finds the force ready.
		e.TakeControl();
		e.transform.position = transform.position + Vector3.up * 0.2f;
		return shovelProjectile;
	}

	public void Reload()
	{
		if (rend.enabled)
		{
			return;
		}
		rend.enabled = true;
		GameObject obj = Instantiate(App.prefabs.collectEffect, transform.position, Quaternion.identity);
		obj.transform.parent = transform;
	}
}
