/*
 * Hopper state in water. A negative gravity scale lifts it; it turns airborne once no water is
 * below.
 */
using UnityEngine;

public class HopperBehaviourSwimState : HopperBehaviourBaseState
{
    public HopperBehaviourSwimState(Rigidbody2D rb, Animator anim, HopperBehaviour hp) : base(rb, anim, hp)
    {
        anim.SetBool("IsGrounded", false);
        rb.gravityScale = -0.3f;
    }

    public override HopperBehaviourBaseState Evaluate()
    {
        if(!CheckLava())
        {
            return new HopperBehaviourAirborneState(rb, anim, hp);
        }

        if(CheckWall(rb.velocity))
        {
            Jump(rb.velocity.normalized);
        }else{
            rb.velocity = new Vector2(rb.velocity.x, Mathf.Clamp(rb.velocity.y, -1f, 1f));

            float horMov = rb.velocity.x;

            // Walk normalizes its input, so only the sign counts, and near zero the hopper paddles
            // right.
            if(Mathf.Abs(horMov) < 0.1f)
                horMov = 1f;

            Walk(Vector2.right * horMov);
        }

        return this;
    }
}
