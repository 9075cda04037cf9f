using UnityEngine;

public class HopperBehaviourGroundedState : HopperBehaviourBaseState
{
    float lastJumpTime;
    bool jumped;

    public HopperBehaviourGroundedState(Rigidbody2D rb, Animator anim, HopperBehaviour hp) : base(rb, anim, hp)
    {
        anim.SetBool("IsGrounded", true);
        rb.gravityScale = 2f;

        lastJumpTime = Time.time;
    }

    public override HopperBehaviourBaseState Evaluate()
    {
        if(CheckLava()) return new HopperBehaviourSwimState(rb, anim, hp);

        if(CheckGrounded())
        {
            // At zero x velocity Sign gives +1, so a still hopper heads right.
            Vector2 dir = Vector2.right * Mathf.Sign(rb.velocity.x);

            // Hoppers jump at walls; popped ones also jump every 3 s or more. One jump per landing,
            // as the ground may stay in reach for a few ticks after the take-off.
            if(!jumped && (CheckWall(dir) || (hp.IsPopped && Time.time - lastJumpTime > 3f)))
            {
                Jump(dir.normalized);
                jumped = true;
            }else{
                // No terrain within 1.6 below the next half tile means a ledge, so it turns back.
                RaycastHit2D groundCheck = Physics2D.Raycast(rb.position + dir * 0.5f, Vector2.down, 1.6f, 1 << LayerMask.NameToLayer("Terrain"));

                if(groundCheck.collider == null)
                {
                    dir = -dir;
                }

                Walk(dir);
            }

            return this;
        }else{
            anim.SetBool("IsGrounded", false);
            return new HopperBehaviourAirborneState(rb, anim, hp);
        }
    }
}
