/*
 * Moves a digger with its own velocity instead of a rigidbody. Jump, Walk and Tilt add to the
 * public velocity, and FixedUpdate turns it into a change of position once per physics step.
 * FixedUpdate casts rays against the Terrain and Default layers to find floors, ceilings and
 * walls. It snaps a grounded body to the middle of a unit cell, then applies gravity, drag and
 * speed limits before it moves. The isDead flag of the DiggerBehaviour on the same object stops
 * horizontal motion and most collision responses.
 */
using UnityEngine;

[RequireComponent(typeof(DiggerBehaviour))]
public class DiggerBody : MonoBehaviour
{
    public float maxSpeed;
    public float minSpeed;
    public float jumpForce;
    public float walkForce;
    public float xDrag;
    public Vector2 velocity;

    private bool isGrounded;
    public bool IsGrounded { get { return isGrounded; } }
    private DiggerBehaviour digger;
    private int terrainMask;
    /// <summary>
    /// Gravity multiplier used on the next step. The last line of FixedUpdate sets it to 5 while
    /// rising or dead and to 1.5 otherwise.
    /// </summary>
    float gravityScale = 1f;
    void Awake()
    {
        // Every raycast in this class counts hits on both the Terrain and the Default layer.
        terrainMask = 1 << LayerMask.NameToLayer("Terrain") | 1 << LayerMask.NameToLayer("Default");
        digger = GetComponent<DiggerBehaviour>();
    }
    
    public void Jump()
    {
        // A jump needs the body to be grounded and nothing within half a unit overhead. The upward
        // CheckForFloors call still adds its small push to velocity even when it cancels the jump.
        if(!isGrounded) return;    

        if(CheckForFloors(Vector2.up))
            return;

        velocity.y += jumpForce; 
    }

    public void Walk(float walkInput)
    {
        velocity += walkInput * walkForce * Vector2.right;

        // Small inputs are raised to minSpeed in the input's direction. For example, with minSpeed
        // 1, walkForce 2, velocity.x 0 and walkInput -0.2, velocity.x becomes -0.4 and is then set
        // to -1.
        if(Mathf.Abs(velocity.x) < minSpeed)
            velocity.x = minSpeed * Mathf.Sign(walkInput);
    }

    /// <summary>
    /// Pushes the body 5 units of speed away from the named side; for example, N pushes down. The
    /// effect spawns half a unit toward the named side. Any other Direction value keeps the default
    /// rightward push.
    /// </summary>
    public void Tilt(Direction dir)
    {
        float tiltForce = 5f;
        Vector2 tiltDir = Vector2.right;

        switch(dir)
        {
            case Direction.N:
                tiltDir = Vector2.down;
                break;
            case Direction.E:
                tiltDir = Vector2.left;
                break;
            case Direction.S:
                tiltDir = Vector2.up;
                break;
            case Direction.W:
                tiltDir = Vector2.right;
                break;
        }

        Instantiate(App.prefabs.tiltEffect, transform.position - new Vector3(tiltDir.x, tiltDir.y, 0) * 0.5f, Quaternion.identity);
        velocity += tiltDir * tiltForce;
    }

    void FixedUpdate()
    {
        Vector3 movementVec = transform.position;

        // A dead body loses its horizontal speed every step, but it still falls.
        if(digger.isDead) velocity.x = 0;

        // Check for floors and ceilings
        if(velocity.y <= 0 && !digger.isDead)
        {
            // Floors are probed only while falling or at rest. While rising, the grounded flag is
            // cleared and a ceiling within reach zeroes the upward speed.
            isGrounded = CheckForFloors(Vector2.down);
        }else{
            isGrounded = false;
            if(!digger.isDead && CheckForFloors(Vector2.up)) 
            {
                velocity.y = 0;
            }
        }

        // Lock player to the floor
        if(isGrounded)
            transform.position = new Vector3(movementVec.x, Mathf.Floor(movementVec.y) + 0.5f, movementVec.z);

        // Fall or land upon it
        velocity.y = isGrounded ? 0 : velocity.y - 10f * Time.fixedDeltaTime * gravityScale;

        // The direction of travel. A velocity.x of zero counts as left.
        Vector2 horCheck = velocity.x > 0 ? Vector2.right : Vector2.left;

        // Horizontal checks
        if(!digger.isDead)
                if(CheckForWalls(horCheck)) 
                {
                    velocity.x = 0; 
                }

        // A wall behind the direction of travel moves the body 0.05 units forward, away from that
        // wall.
        if(!digger.isDead && CheckForWalls(-horCheck))
            transform.position = new Vector3(movementVec.x + horCheck.x * 0.05f, transform.position.y, movementVec.z);

        // Velocity should shrink on own
        velocity.x = Mathf.Clamp(velocity.x - xDrag * Mathf.Sign(velocity.x) * Time.fixedDeltaTime, Mathf.Min(0f, velocity.x), Mathf.Max(0f, velocity.x)); 
        
        // Velocity limitation
        float absVelX = Mathf.Abs(velocity.x);

        // Speeds above maxSpeed are capped with their sign kept. Speeds below minSpeed after drag
        // drop to zero, so minSpeed also acts as a stop threshold. For example, with maxSpeed 6
        // and minSpeed 0.5, a speed of 7 becomes 6 and 0.3 becomes 0.
        if(absVelX > maxSpeed)
            velocity = new Vector2(maxSpeed * Mathf.Sign(velocity.x), velocity.y);
        else if(absVelX < minSpeed)
            velocity = new Vector2(0f, velocity.y);


        float xChange = (velocity.x * Time.fixedDeltaTime);
        float yChange = (velocity.y * Time.fixedDeltaTime);
        
        transform.position += new Vector3(xChange, yChange, 0f);

        // Set after moving, so it takes effect on the next step's gravity.
        gravityScale = velocity.y > 0 || digger.isDead ? 5 : 1.5f;
    }

    // Check for collision with a wall
    bool CheckForWalls(Vector2 dir)
    {
        Vector3 currentPos = transform.position;
        float side = 0.4f;
        // Two horizontal rays start 0.4 below and 0.4 above the centre. They reach 0.35 while
        // grounded and 0.25 in the air.
        float rayDist = isGrounded ? 0.35f : 0.25f;
        Vector3 offset = Vector3.down * side;

        // Shoot two ray casts going to the direction
        RaycastHit2D hit1 = Physics2D.Raycast(currentPos + offset, dir, rayDist, terrainMask);
        RaycastHit2D hit2 = Physics2D.Raycast(currentPos - offset, dir, rayDist, terrainMask);

        return hit1.collider != null || hit2.collider != null;
    }

    /// <summary>
    /// Casts two rays 0.5 long along dir, starting 0.2 left and 0.2 right of the centre. It returns
    /// true if either ray hits.
    /// </summary>
    bool CheckForFloors(Vector2 dir)
    {
        bool finalHit = false;
        float distDiff = 0f;
        float side = 0.5f;
        Vector3 currentPos = transform.position;
        Vector3 offset = Vector3.left * 0.2f;

        RaycastHit2D hit1 = Physics2D.Raycast(currentPos + offset, dir, side, terrainMask);

        if(hit1.collider != null)
        {
            // How far the hit lies inside the half-unit reach, clamped to 0..1; a hit at 0.3 gives
            // 0.2. The larger value of the two rays is added to velocity along dir.
            distDiff = Mathf.Clamp01(side - hit1.distance);
            finalHit = true;
        }

        RaycastHit2D hit2 = Physics2D.Raycast(currentPos - offset, dir, side, terrainMask);

        if(hit2.collider != null)
        {
            distDiff = Mathf.Max(Mathf.Clamp01(side - hit2.distance), distDiff);
            finalHit = true;
        }

        if(finalHit && !digger.isDead)
            velocity += dir * distDiff;

        return finalHit;
    }
}
