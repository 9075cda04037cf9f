/*
 * Implements the networked thrown shovel. ShovelThrower calls Shoot before TakeControl, and
 * ControlGained then applies the stored impulse. Each tick the controller sorts the velocity into
 * one of eight directions in state.Rotation, and sets Collided when the shovel slows down or hits
 * a block. Every peer draws the sprite and collider rotation from state, and after a collision
 * moves the collider to the Collectible layer. A pickup sends an event to the controller, which
 * reloads the digger and destroys the entity; Detached spawns a collect effect.
 */
using Bolt;
using UnityEngine;

public class ShovelProjectile : EntityEventListener<IShovelState>
{
	public Sprite straightSprite;
	public Sprite diagonalSprite;
	public DiggerBehaviour digger;

	private Rigidbody2D rb;
	private SpriteRenderer rend;
	private Transform colliderTransform;
	private Vector2 shootForce;

	public override void Attached()
	{
		state.SetTransforms(state.Transform, transform);
		rb = GetComponent<Rigidbody2D>();
		rend = GetComponentInChildren<SpriteRenderer>();
		colliderTransform = GetComponentInChildren<BoxCollider2D>().transform;
	}

	private void Update()
	{
		// Each direction picks the straight or diagonal sprite and sets separate rotations for the
		// sprite and the collider child.
		switch ((Direction)state.Rotation)
		{
			case Direction.N:
				rend.sprite = straightSprite;
				rend.transform.localRotation = Quaternion.Euler(0, 0, 90);
				colliderTransform.localRotation = Quaternion.Euler(0, 0, 90);
				break;
			case Direction.Ne:
				rend.sprite = diagonalSprite;
				rend.transform.localRotation = Quaternion.identity;
				colliderTransform.localRotation = Quaternion.Euler(0, 0, 45);
				break;
			case Direction.E:
				rend.sprite = straightSprite;
				rend.transform.localRotation = Quaternion.identity;
				colliderTransform.localRotation = Quaternion.identity;
				break;
			case Direction.Se:
				rend.sprite = diagonalSprite;
				rend.transform.localRotation = Quaternion.Euler(0, 0, -90);
				colliderTransform.localRotation = Quaternion.Euler(0, 0, -45);
				break;
			case Direction.S:
				rend.sprite = straightSprite;
				rend.transform.localRotation = Quaternion.Euler(0, 0, -90);
				colliderTransform.localRotation = Quaternion.Euler(0, 0, -90);
				break;
			case Direction.Sw:
				rend.sprite = diagonalSprite;
				rend.transform.localRotation = Quaternion.Euler(0, 0, 180);
				colliderTransform.localRotation = Quaternion.Euler(0, 0, 45);
				break;
			case Direction.W:
				rend.sprite = straightSprite;
				rend.transform.localRotation = Quaternion.Euler(0, 0, 180);
				colliderTransform.localRotation = Quaternion.Euler(0, 0, 180);
				break;
			case Direction.Nw:
				rend.sprite = diagonalSprite;
				rend.transform.localRotation = Quaternion.Euler(0, 0, 90);
				colliderTransform.localRotation = Quaternion.Euler(0, 0, -45);
				break;
		}
		if (!state.Collided)
		{
			return;
		}
		// Repeated every frame on every peer once Collided is set in state.
		colliderTransform.gameObject.layer = LayerMask.NameToLayer("Collectible");
		rb.gravityScale = 0;
	}

	public override void ControlGained()
	{
		// shootForce must already be set by Shoot; ShovelThrower calls Shoot before TakeControl.
		rb.AddForce(shootForce, ForceMode2D.Impulse);
	}

	public override void Detached()
	{
		Instantiate(App.prefabs.collectEffect, transform.position, Quaternion.identity);
	}

	public override void SimulateController()
	{
		if (state.Collided)
		{
			return;
		}
		// A speed under 0.1 counts as stopped.
		if (rb.velocity.magnitude < 0.1f)
		{
			state.Collided = true;
			rb.velocity = Vector2.zero;
		}
		// After a stop the velocity is zero, so SetStateRotation receives a zero vector, which
		// falls through to Sw.
		Vector2 dir = rb.velocity.normalized;
		SetStateRotation(dir);
	}

	private void SetStateRotation(Vector2 dir)
	{
		Direction direction = Direction.E;
		// Rotating by 22.5 degrees lines the eight 45-degree sectors up with the x-versus-y tests.
		// East (1,0) becomes (0.924, 0.383), where y>0 and x>y, giving E. (0.707, 0.707) becomes
		// (0.383, 0.924), giving Ne.
		dir = Utils.Rotate(dir, 22.5f);
		if (dir.y > 0)
		{
			if (dir.x > 0 && dir.x <= dir.y)
			{
				direction = Direction.Ne;
			}
			if (dir.x > 0 && dir.x > dir.y)
			{
				direction = Direction.E;
			}
			if (dir.x <= 0 && -dir.x <= dir.y)
			{
				direction = Direction.N;
			}
			if (dir.x <= 0 && -dir.x > dir.y)
			{
				direction = Direction.Nw;
			}
		}
		else
		{
			if (dir.x > 0 && dir.x <= -dir.y)
			{
				direction = Direction.S;
			}
			if (dir.x > 0 && dir.x > -dir.y)
			{
				direction = Direction.Se;
			}
			if (dir.x <= 0 && -dir.x <= -dir.y)
			{
				direction = Direction.Sw;
			}
			if (dir.x <= 0 && -dir.x > -dir.y)
			{
				direction = Direction.W;
			}
		}
		state.Rotation = (int)direction;
	}

	public void Shoot(Vector2 force)
	{
		shootForce = force;
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		// Enemies are killed only while the shovel is in flight. Blocks are handled only by the
		// owner.
		if (collision.collider.CompareTag("Enemy") && !state.Collided)
		{
			collision.gameObject.GetComponent<IEnemy>().Die();
		}
		else if (collision.collider.CompareTag("Block"))
		{
			if (!entity.IsOwner)
			{
				return;
			}
			state.Collided = true;
			rb.velocity = Vector2.zero;
			rb.gravityScale = 0;
			rb.isKinematic = true;
			// The shovel faces from its body centre toward the first contact point, pointing into
			// the block it stuck in.
			SetStateRotation((collision.GetContact(0).point - rb.position).normalized);
		}
	}

	public void PickUp(bool force)
	{
		// The controlling peer ignores unforced pickups; other peers and forced calls go through.
		if (entity.HasControl && !force)
		{
			return;
		}
		// Sent only to the controller, which handles it in OnEvent.
		ShovelPickedUpEvent.Create(entity, EntityTargets.OnlyController).Send();
	}

	public override void OnEvent(ShovelPickedUpEvent evt)
	{
		// digger is set by ShovelThrower on the peer that threw the shovel.
		digger.Reload();
		BoltNetwork.Destroy(gameObject);
	}
}
