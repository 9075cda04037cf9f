/*
 * Free-flying body for the ghost, moved by hand like the digger. Move adds input force and sets
 * the drag, Dash starts a coroutine, and FixedUpdate handles the dash cooldown, wall stops, the
 * speed cap, drag, the ball's chain pull and movement. Start reads the ball from GhostBehaviour,
 * which creates it in Attached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(GhostBehaviour))]
public class GhostBody : MonoBehaviour
{
    public float maxSpeed;
    public float moveForce;
    public float gravityScale;
    public float dragMax;
    private float currentDrag;

    public float dashDuration = 0.3f;

    private bool isDashing;
    public bool IsDashing { get { return isDashing; } }

    private bool canDash;
    public bool CanDash { get { return canDash; } }

    private float lastDashTime;
    public float dashCooldown;
    public float dashSpeed;
    public Vector2 velocity;

    private int terrainMask;
    private int enemyMask;
    public BallBody ball;

    void Awake()
    {
        terrainMask = 1 << LayerMask.NameToLayer("Default");
        enemyMask = 1 << LayerMask.NameToLayer("Enemies");
    }

    public void Start()
    {
        ball = GetComponent<GhostBehaviour>().ball;
    }

    public void Move(Vector2 direction)
    {
        if(isDashing) return;

        // Squaring the input gives finer control at low tilt: half tilt gives a quarter of the
        // force. Drag falls as input grows, from dragMax at rest to zero at full input.
        float strength = Mathf.Clamp01(direction.magnitude);
        strength *= strength;

        currentDrag = (1f - strength) * dragMax;

        velocity += strength * moveForce * direction.normalized;
    }

    public void Dash()
    {
        if(!canDash) return;
        
        StartCoroutine(DashSequence());
    }

    /// <summary>
    /// Holds still with zero velocity and gravity for dashDuration. Then it moves at dashSpeed
    /// along the current input, or along the pre-dash heading if there is none, for another
    /// dashDuration. Each frame of that phase it pops enemies within 0.75, and at the end it
    /// restores gravity and the pre-dash velocity.
    /// </summary>
    IEnumerator DashSequence()
    {
        Vector2 oldDirection = velocity;
        canDash = false;
        isDashing = true;
        lastDashTime = Time.time;
        float oldVel = velocity.magnitude;
        float oldGrav = gravityScale;
        gravityScale = 0f;
        velocity = Vector2.zero;

        yield return new WaitForSeconds(dashDuration);

        float dashStartTime = Time.time;

        Vector2 dir = new Vector2(App.input.GetAxis(Axis.Horizontal), App.input.GetAxis(Axis.Vertical));

        velocity = dir == Vector2.zero ? oldDirection.normalized * dashSpeed : dir.normalized * dashSpeed;

        while(dashDuration > Time.time - dashStartTime)
        {
            Collider2D[] results = Physics2D.OverlapCircleAll(transform.position, 0.75f, enemyMask);

            foreach(Collider2D r in results)
            {
                r.GetComponent<HopperBehaviour>().Pop();
            }

            yield return new WaitForEndOfFrame();
        }

        gravityScale = oldGrav;
        // Restores the pre-dash speed in the pre-dash direction.
        velocity = oldDirection.normalized * oldVel;
        isDashing = false;
    }

    void FixedUpdate()
    {
        // lastDashTime is set when the dash begins, so the cooldown counts from the start of the
        // wind-up.
        canDash = Time.time - lastDashTime > dashCooldown;

        // Terrain within 0.45 along the velocity stops the ghost completely.
        if(CheckForWalls(velocity)) velocity = Vector2.zero; 

        float vel = velocity.magnitude;

        // The cap is skipped during a dash, so dashSpeed can exceed maxSpeed.
        if(!isDashing && vel > maxSpeed)
            velocity = velocity.normalized * maxSpeed;

        // The clamp stops drag from flipping the sign. For example, vx 0.1 with drag 5 and dt 0.02
        // gives 0, not -0.1.
        velocity.x = Mathf.Clamp(velocity.x - currentDrag * Mathf.Sign(velocity.x) * Time.fixedDeltaTime, Mathf.Min(0f, velocity.x), Mathf.Max(0f, velocity.x));
        
        velocity.y = Mathf.Clamp(velocity.y - currentDrag * Mathf.Sign(velocity.y) * Time.fixedDeltaTime, Mathf.Min(0f, velocity.y), Mathf.Max(0f, velocity.y));

        Vector2 pull = ball.Simulate();

        // Simulate runs every step so the ball keeps moving, but its pull is ignored while
        // dashing.
        velocity += isDashing ? Vector2.zero : pull;

        float xChange = (velocity.x * Time.fixedDeltaTime);
        float yChange = (velocity.y * Time.fixedDeltaTime);
        
        transform.position += new Vector3(xChange, yChange, 0f);
    }

    // Check for collision with a wall
    bool CheckForWalls(Vector2 dir)
    {
        Vector3 currentPos = transform.position;
        float rayDist = 0.45f;
        
        RaycastHit2D hit = Physics2D.Raycast(currentPos, dir, rayDist, terrainMask);

        return hit.collider != null;
    }
}
