/*
 * Networked hopper enemy. The controlling peer starts a grounded state in ControlGained. Each
 * SimulateController tick calls Evaluate, replaces the state with the result, caps horizontal
 * speed and publishes velocity. Pop sets the flag locally and sends HopperPoppedEvent to the other
 * peers, whose OnEvent removes the helmet and spawns a pop effect. Die acts only on the owner and
 * only for a popped hopper: it may add a checkpoint block, then destroys the entity.
 */
using UnityEngine;
using Bolt;

public class HopperBehaviour : EntityEventListener<IHopperState>, IEnemy
{
    private Rigidbody2D rb;
    private bool isPopped = false;
    private HopperBehaviourBaseState currentBehaviourState;
    private Transform spriteTransform;

    public bool IsPopped {get { return isPopped; }}

    public float walkForce;
    public float jumpForce;

    public float maxSpeed;

    public override void Attached()
    {
        state.SetTransforms(state.Transform, transform);
        Animator anim = GetComponentInChildren<Animator>();
        state.SetAnimator(anim);

        rb = GetComponent<Rigidbody2D>();
        spriteTransform = GetComponentInChildren<SpriteRenderer>().transform;

    }

    void Update()
    {
        // The sprite faces against the x velocity, and a speed of zero counts as positive.
        spriteTransform.localScale = new Vector3(-Mathf.Sign(state.Velocity.x), 1f, 1f);
    }

    public override void ControlGained()
    {
        currentBehaviourState = new HopperBehaviourGroundedState(rb, state.Animator, this);
    }

    public override void SimulateController()
    {
        currentBehaviourState = currentBehaviourState.Evaluate();

        rb.velocity = new Vector2(Mathf.Clamp(rb.velocity.x, -maxSpeed, maxSpeed), rb.velocity.y);
        state.Velocity = rb.velocity;
    }

    public override void Detached()
    {
        App.sfx.SpawnDeathEffect(transform.position + Vector3.back * 0.1f);
    }

    public void Die()
    {
        if(!entity.IsOwner || !isPopped) return;

        GameObject cp = GameObject.FindWithTag("Checkpoint");
        Vector3 cpPos = cp.transform.position;

        Vector3 pos = new Vector3(cpPos.x, cpPos.y, 0f); 

        // A block is placed only when the Checkpoint-tagged object is named HiddenCheckpoint.
        if(cp.name == "HiddenCheckpoint")
            App.game.AddBlock(Direction.S, pos, BlockType.LevelCheckpoint);

        BoltNetwork.Destroy(gameObject);
    }

    public override void OnEvent(HopperPoppedEvent evt)
    {
        isPopped = true;
        Destroy(transform.Find("HopperSprite").Find("helmet").gameObject);
        Instantiate(App.prefabs.hopperPop, transform.position, Quaternion.identity);

    }

    public void Pop()
    {
        if(isPopped) return;
        
        isPopped = true;

        HopperPoppedEvent.Create(entity, EntityTargets.EveryoneExceptOwner).Send();
    }
}
