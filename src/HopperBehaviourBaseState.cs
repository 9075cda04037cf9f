/*
 * Base of the hopper state machine. It holds the rigidbody, animator and owning HopperBehaviour,
 * and gives subclasses short raycast checks plus jump and walk helpers applied as forces. Its
 * Evaluate returns itself.
 */
using UnityEngine;
using System.Collections;

public class HopperBehaviourBaseState
{
    protected Rigidbody2D rb;
    protected Animator anim;
    protected HopperBehaviour hp;

    public HopperBehaviourBaseState(Rigidbody2D rb, Animator anim, HopperBehaviour hp)
    {
        this.rb = rb;
        this.anim = anim;
        this.hp = hp;
    }

    public virtual HopperBehaviourBaseState Evaluate()
    {
        return this;
    }

    protected bool CheckGrounded()
    {
        int terrainMask = 1 << LayerMask.NameToLayer("Terrain");
        terrainMask |= 1 << LayerMask.NameToLayer("Collectible");

        // Reaches 0.6 below the centre and counts Terrain and Collectible as ground.
        RaycastHit2D check = Physics2D.Raycast(rb.position, Vector2.down, 0.6f, terrainMask);
            
        return check.collider != null;
    }

    protected bool CheckLava()
    {
        int waterMask = 1 << LayerMask.NameToLayer("Water");

        // Reaches 0.55 below the centre against the Water layer.
        RaycastHit2D check = Physics2D.Raycast(rb.position, Vector2.down, 0.55f, waterMask);

        return check.collider != null;
    }

    protected bool CheckWall(Vector2 dir)
    {
        int terrainMask = 1 << LayerMask.NameToLayer("Terrain");
        terrainMask |= 1 << LayerMask.NameToLayer("Default");
        terrainMask |= 1 << LayerMask.NameToLayer("Collectible");

        RaycastHit2D check = Physics2D.Raycast(rb.position, dir, 0.55f, terrainMask);

        return check.collider != null;
    }

    protected void Jump(Vector2 dir)
    {
        hp.StartCoroutine(JumpSequence(dir));
    }

    /// <summary>
    /// Clears vertical speed and applies an upward impulse of jumpForce. The WaitUntil predicate
    /// then pushes along dir by 2.5 each time it is checked, for 0.4 s, and a 0.1 impulse back
    /// follows. The coroutine runs on HopperBehaviour, so it outlives a state change.
    /// </summary>
    IEnumerator JumpSequence(Vector2 dir)
    {
        float jumpTime = Time.time;

        rb.velocity = new Vector2(rb.velocity.x, 0f);
        rb.AddForce(Vector2.up * hp.jumpForce, ForceMode2D.Impulse);

        yield return new WaitUntil(() => {
            rb.AddForce(dir * 2.5f, ForceMode2D.Force); 
            return Time.time - jumpTime > 0.4f; 
        });

        rb.AddForce(-dir * 0.1f, ForceMode2D.Impulse);
    }

    protected void Walk(Vector2 dir)
    {
        rb.AddForce(dir.normalized * hp.walkForce, ForceMode2D.Force);
    }

    protected void WalkRight()
    {
        rb.AddForce(Vector2.left, ForceMode2D.Force);
    }
}
