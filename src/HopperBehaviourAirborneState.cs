/*
 * Hopper state while off the ground. Each tick it switches to swimming over water, switches to
 * grounded on landing, or stays as it is.
 */
using UnityEngine;

public class HopperBehaviourAirborneState : HopperBehaviourBaseState
{
    public HopperBehaviourAirborneState(Rigidbody2D rb, Animator anim, HopperBehaviour hp) : base(rb, anim, hp)
    {
        anim.SetBool("IsGrounded", false);
        rb.gravityScale = 2f;
    }

    public override HopperBehaviourBaseState Evaluate()
    {
        if(CheckLava()) return new HopperBehaviourSwimState(rb, anim, hp);
        
        if(!CheckGrounded())
        {
            return this;
        }else{
            return new HopperBehaviourGroundedState(rb, anim, hp);
        }
    }
}
