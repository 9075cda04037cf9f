/*
 * Networked ghost player whose IGhostState carries velocities and the dash, strain and can-dash
 * flags between peers. Attached wires up the body, sprite, animator, lights and effects, spawns
 * the chained ball, and registers both transforms with the state. On the controlling peer,
 * SimulateController feeds input to GhostBody and copies the results into the state. It also picks
 * up collectibles and steers the direction light and the block preview. FixedUpdate copies the
 * state's velocities back into GhostBody and the ball, and Update drives animation and effects
 * from the state.
 */
using UnityEngine;
using Bolt;
using System;

[RequireComponent(typeof(GhostBody))]
public class GhostBehaviour : EntityBehaviour<IGhostState>, IResettable
{
    private GhostBody gb;
    private SpriteRenderer rend;
    private Animator anim;

    private BoltEntity bo;

    private GameObject lightObject;
    private GameObject bodyLight;
    private GameObject ghostBlockHelper;

    public BallBody ball;

    private ParticleSystem dashEffect;
    private ParticleSystem sweat;

    private int collectibleMask;
    private bool dashPressed = false;

    // Use this for initialization
    void Awake () {
        // Used by the pickup overlap in SimulateController.
        collectibleMask = 1 << LayerMask.NameToLayer("Collectible");
    }
	
	// Update is called once per frame
	void Update () {
        if (state.IsDashing)
        {
            anim.SetBool("IsDashing", true);
            dashEffect.Play();
        }
        else
        {
            anim.SetBool("IsDashing", false);
            dashEffect.Stop();
        }

        if (state.IsStrained)
        {
            anim.SetBool("IsStrained", true);

            if(!sweat.isPlaying)
                sweat.Play();
        }
        else
        {
            anim.SetBool("IsStrained", false);
            sweat.Stop();
        }

        // A ±0.05 dead zone keeps the last facing while the ghost is nearly still.
        if (state.Velocity.x > 0.05f)
            rend.flipX = true;
        else if (state.Velocity.x < -0.05f)
            rend.flipX = false;

        bodyLight.SetActive(state.CanDash);

        // Everything below reads input and runs only on the peer that owns the entity.
        if(!entity.IsOwner) return;

        if(App.input.GetButtonDown(Axis.Jump))
        {
            // Kept until the next SimulateController call, which dashes and clears it.
            dashPressed = true;
        }

        // Requests a stone block in direction S from the ghost's position, but only while the game
        // reports blocks left.
        if(App.input.GetButtonDown(Axis.Throw) && App.game.BlockCount > 0)
        {
            App.game.AddBlock(Direction.S, transform.position, BlockType.Stone);
        }

        if(App.input.GetButtonDown(Axis.Dig))
        {
            // Die does nothing unless the hopper it finds is owned here and already popped.
            FindObjectOfType<HopperBehaviour>().Die();
        }

        if(App.input.GetButtonDown(Axis.Do))
        {
            Debug.Log("Add block at " + transform.position);
            App.game.AddBlock(Direction.S, transform.position, BlockType.LevelCheckpoint);
        }
    }

    public override void Attached()
    {
        gb = GetComponent<GhostBody>();
        rend = transform.Find("GhostSprite").GetComponent<SpriteRenderer>();
        anim = GetComponentInChildren<Animator>();
        // Each peer creates its own ball and links it back through ghostTransform, so it can be
        // synced through BallTransform.
        ball = Instantiate(App.prefabs.ball, transform.position, Quaternion.identity).GetComponent<BallBody>();
        ball.ghostTransform = transform;
        ball.transform.position = transform.position;
        state.SetTransforms(state.Transform, transform);
        state.SetTransforms(state.BallTransform, ball.transform);
        state.SetAnimator(anim);

        lightObject = GameObject.Find("Direction Light");
        bodyLight = GameObject.Find("Body Light");
        dashEffect = transform.Find("dashEffect").GetComponent<ParticleSystem>();
        sweat = transform.Find("sweat").GetComponent<ParticleSystem>();
        ghostBlockHelper = GameObject.Find("GhostBlockHelper");
    }

    void FixedUpdate()
    {
        // These overwrite the body's and ball's velocities with the state's values, so the state
        // is the source of velocity on every peer.
        gb.velocity = state.Velocity;
        ball.velocity = state.BallVelocity;
    }
    
    public override void SimulateController()
    {
        Vector2 inputDir = new Vector2(App.input.GetAxis(Axis.Horizontal), App.input.GetAxis(Axis.Vertical));

        gb.Move(inputDir);

        if(dashPressed)
        {
            gb.Dash();
            dashPressed = false;
        }

        state.Velocity = gb.velocity;
        state.BallVelocity = ball.velocity;
        state.IsDashing = gb.IsDashing;

        Vector3 diff = ball.transform.position - transform.position;
        // Strained means the input points away from the ball and the chain is at full length. For
        // example, with the ball 2 units left, chainLength 2 and input right, the dot product is
        // negative, so IsStrained is true.
        state.IsStrained = Vector2.Dot(inputDir, diff) < 0 && diff.magnitude >= ball.chainLength;
        state.CanDash = gb.CanDash;

        // The first collectible within 0.5 units is picked up through the ShovelProjectile on its
        // parent.
        Collider2D collectible = Physics2D.OverlapCircle(transform.position, 0.5f, collectibleMask);
        
        if(collectible != null)
        {
            collectible.transform.parent.GetComponent<ShovelProjectile>().PickUp(false);
        }

        // Gives the heading in degrees, minus 90 so the light's up axis points along it. It uses
        // the input, or the velocity when there is no input. Input to the right gives -90. The
        // lerp by 0.5 halves the remaining turn each tick.
        double lightAngle = (inputDir == Vector2.zero ? Math.Atan2(gb.velocity.y, gb.velocity.x) : Math.Atan2(inputDir.y, inputDir.x)) * (180d / Math.PI) - 90d;
        Quaternion targetRotation = Quaternion.Euler(0f, 0f, (float)lightAngle);
        lightObject.transform.rotation = Quaternion.Lerp(lightObject.transform.rotation, targetRotation, 0.5f);

        if(App.game.BlockCount > 0)
        {
            ghostBlockHelper.GetComponent<SpriteRenderer>().enabled = true;
            // Moves the preview to the cell one unit below the ghost.
            ghostBlockHelper.transform.position = App.game.GetTilePositionAt(transform.position + Vector3.down);
        }
        else
        {
            ghostBlockHelper.GetComponent<SpriteRenderer>().enabled = false;
        }
    }

    /// <summary>
    /// Puts the ghost and its ball on the same point.
    /// </summary>
    public void Reset(Vector3 where)
    {
        transform.position = where;
        ball.transform.position = where;
    }
}
