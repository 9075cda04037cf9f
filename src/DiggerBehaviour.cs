/*
 * Drives the digger character over Bolt. Update runs on every peer and draws animation, dust,
 * facing and the shovel from the synced state; on the owner it also records button presses that
 * SimulateOwner consumes on the next network tick. SimulateOwner checks enemy, pickup, water and
 * fall contacts, walks and jumps the DiggerBody, and writes the results back to state. Death runs
 * DrownSequence, which waits for the lava, resets the level, respawns and starts a fresh shield,
 * and the events it sends replay the visual parts on other peers.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(DiggerBody))]
public class DiggerBehaviour : Bolt.EntityEventListener<IDiggerState>, IResettable
{
    private BoltEntity bo;
    private DiggerBody db;
    private ShovelThrower thrower;
    private Animator anim;
    private SpriteRenderer rend;
    private GameObject lamp;
    private GameObject shield;
    private ParticleSystem dustEffect;

    private float animSpeed = 2.6f;

    private bool isGrounded;

    private ShovelProjectile projectile;

    public bool isDead;
    private bool isShielded;

    /// <summary>
    /// These flags carry a press from Update to the next SimulateOwner, so a press that falls
    /// between ticks is not lost.
    /// </summary>
    private bool jumpPressed;
    private bool shootPressed;

    private int enemyMask;
    private int collectibleMask;

    /// <summary>
    /// Horizontal velocity of the previous tick, used by IsSkidding.
    /// </summary>
    private float lastWalkDirection;

    // Update is called once per frame
    void Update() {
        
        // Walk animation speed follows horizontal speed: a speed of 5.2 gives an animation speed
        // of 2.
        anim.speed = state.IsGrounded && state.Speed > 0 ? state.Speed / animSpeed : 1;
        anim.SetFloat("VelocityY", state.Velocity.y);

        if (state.IsGrounded) {
            if (state.PlayDust && !dustEffect.isPlaying) {
                dustEffect.Play();
            }
        } else {
            dustEffect.Stop();
        }

        // Facing is shown by mirroring x, which also mirrors child effects.
        transform.localScale = new Vector3(state.IsFlipped ? 1 : -1, 1, 1);
        if (state.HasShovel) {
            // Every frame the thrower shows held or thrown from HasShovel; only the owner's call
            // in SimulateOwner passes true.
            thrower.Reload();
        }
        else {
            thrower.Throw(false, this);
        }

        if (!entity.IsOwner) {
            return;
        }

        if (App.input.GetButtonDown(Axis.Jump)) {
            jumpPressed = true;
        }

        if (App.input.GetButtonDown(Axis.Throw)) {
            shootPressed = true;
        }

        if (App.input.GetButtonDown(Axis.Dig) && state.HasShovel) {
            Dig();
        }
    }

    public override void Attached() {
        db = GetComponent<DiggerBody>();
        thrower = GetComponentInChildren<ShovelThrower>();
        anim = GetComponentInChildren<Animator>();
        rend = transform.Find("DiggerSprite").GetComponent<SpriteRenderer>();
        shield = transform.Find("Shield").gameObject;
        lamp = transform.Find("light").gameObject;
        dustEffect = GetComponentInChildren<ParticleSystem>();
        state.SetTransforms(state.Transform, transform);
        state.SetAnimator(anim);
        enemyMask = 1 << LayerMask.NameToLayer("Enemies");
        collectibleMask = 1 << LayerMask.NameToLayer("Collectible");
        // Each spawn starts with five seconds of immunity to enemies.
        StartCoroutine(ShieldSequence());
    }

    public override void ControlGained() {
        state.HasShovel = true;
    }

    void FixedUpdate() {
        // Body velocity comes from state on every fixed step, so any change meant to last must
        // also be written to state.
        db.velocity = state.Velocity;
    }

    public override void SimulateOwner() {
        if (!isShielded && !isDead) {
            // Enemy contact starts the drown directly, and isDead stops it from repeating.
            if (Physics2D.OverlapCircle(transform.position, 0.4f, enemyMask) != null) {
                StartCoroutine(DrownSequence());
            }
        }

        if (!isDead) {
            var c = Physics2D.OverlapCircle(transform.position, 0.4f, collectibleMask);
            if (c != null) {
                // The collider's parent carries the ShovelProjectile, hence the parent lookup.
                c.transform.parent.GetComponent<ShovelProjectile>().PickUp(true);
            }
        }

        if (!isDead) {
            // A water hit within 0.55 below, or a fall under y -20, counts as death.
            if (Physics2D.Raycast(transform.position, Vector2.down, 0.55f, 1 << LayerMask.NameToLayer("Water")).collider != null || transform.position.y < -20) {
                Die();
            }

            state.PlayDust = false;
            if (jumpPressed) {
                db.Jump();
                jumpPressed = false;
            }

            if (shootPressed) {
                projectile = thrower.Throw(true, this);
                state.HasShovel = false;
            }

            shootPressed = false;
        
            var walkInput = App.input.GetAxis(Axis.Horizontal);

            // Skid dust needs ground contact; a landing further down sets it too, even while dead.
            state.PlayDust = isGrounded && IsSkidding(walkInput);
            if (Mathf.Abs(walkInput) > 0) {
                db.Walk(walkInput);
                state.IsFlipped = Mathf.Sign(walkInput) < 0;
                state.Animator.SetBool("IsWalking", true);
            }
            else {
                state.Animator.SetBool("IsWalking", false);
            }
        }

        if (!isGrounded && db.IsGrounded) {
            state.PlayDust = true;
        }

        isGrounded = db.IsGrounded;
        state.Animator.SetBool("IsGrounded", isGrounded);
        state.Speed = Mathf.Abs(db.velocity.x);
        state.Velocity = db.velocity;
        lastWalkDirection = db.velocity.x;
    }

    private void Dig() {
        var dir = new Vector2(App.input.GetAxis(Axis.Horizontal), App.input.GetAxis(Axis.Vertical));
        if (dir == Vector2.zero) {
            // With no stick input, the dig goes straight ahead in the facing direction.
            dir = new Vector2(state.IsFlipped ? -1 : 1, 0);
        }

        var digDirection = Utils.GetDigDirection(dir.normalized);
        App.game.RemoveBlock(digDirection, transform.position);
    }

    public void Slash(Direction dir, bool tilt) {
        StartCoroutine(SlashSequence(dir, tilt));
    }

    private IEnumerator SlashSequence(Direction dir, bool tilt) {
        if (tilt) {
            db.Tilt(dir);
        }

        if (entity.IsOwner) {
            // Keeps a tilt from being overwritten by FixedUpdate.
            state.Velocity = db.velocity;
        }

        thrower.gameObject.SetActive(false);

        var slash = Instantiate(App.prefabs.slashEffect, transform);
        
        float distance = 0.3f;
        // E and W share one local offset; the parent's mirrored x decides which side the effect
        // lands on.
        switch (dir) {
            case Direction.N:
                slash.transform.localPosition = new Vector3(0, distance, 0);
                slash.transform.localRotation = Quaternion.Euler(0, 0, -90);
                break;

            case Direction.E:
                slash.transform.localPosition = new Vector3(-distance, 0, 0);
                break;

            case Direction.S:
                slash.transform.localPosition = new Vector3(-distance * 0.5f, -distance * 0.5f, 0);
                slash.transform.localScale = new Vector3(1, -1, 1);
                slash.transform.localRotation = Quaternion.Euler(0, 0, 90);
                break;

            case Direction.W:
                slash.transform.localPosition = new Vector3(-distance, 0, 0);
                break;
        }

        // Destroyed Unity objects compare equal to null, so this waits for the effect to end and
        // re-hides the shovel each frame in the meantime.
        yield return new WaitUntil(() => {
            thrower.gameObject.SetActive(false);
            return slash == null;
        });
        
        thrower.gameObject.SetActive(true);
    }

    private void Respawn() {
        isDead = false;
        transform.position = App.game.currentSpawnPosition;
        db.velocity = Vector2.zero;
        // FixedUpdate copies state.Velocity into the body, so the stop is written to state too.
        state.Velocity = Vector2.zero;
        // Other peers run the spawn shield through OnEvent(RespawnEvent).
        RespawnEvent.Create(entity, EntityTargets.EveryoneExceptOwner).Send();
        if (projectile == null) {
            return;
        }

        // Any thrown shovel still tracked is picked up.
        projectile.PickUp(true);
    }

    private IEnumerator ShieldSequence() {
        isShielded = true;
        shield.SetActive(true);
        yield return new WaitForSeconds(5);
        shield.SetActive(false);
        isShielded = false;
    }

    public void Reload() {
        thrower.Reload();
        projectile = null;
        state.HasShovel = true;
    }

    public void Die() {
        if (isDead) {
            return;
        }

        StartCoroutine(DrownSequence());
    }

    private IEnumerator DrownSequence() {
        isDead = true;
        // Sets an upward velocity of 10, then waits until the lava is more than 0.5 above the
        // digger.
        db.velocity.y = 10;
        yield return new WaitUntil(() => App.game.GetLavaLevel() - transform.position.y > 0.5f);
        // With EveryoneExceptOwner as the target, the owner does not run OnEvent(DrownEvent)
        // itself.
        var evt = DrownEvent.Create(entity, EntityTargets.EveryoneExceptOwner);
        evt.Position = transform.position;
        evt.Send();

        yield return App.game.ResetLevel();
        yield return new WaitForSeconds(1);
        Respawn();
        StartCoroutine(ShieldSequence());
    }

    public override void OnEvent(DrownEvent evt) {
        isShielded = false;
        rend.color = Color.white;
        rend.enabled = true;
        lamp.SetActive(true);
        // The effect spawns one unit back on z from the sent position.
        Instantiate(App.prefabs.diggerDrownEffect, evt.Position + Vector3.back, App.prefabs.diggerDrownEffect.transform.rotation);
    }

    private bool IsSkidding(float walkInput) {
        // Mathf.Sign(0) is 1, so releasing the stick after moving left also counts: a last value
        // of -3 and an input of 0 give signs -1 and 1.
        var pushingOpposite = Mathf.Abs(lastWalkDirection) > 0.1f && Math.Abs(Mathf.Sign(lastWalkDirection) - Mathf.Sign(walkInput)) > 0.1f;
        var releasedWhileMoving = Mathf.Abs(db.velocity.x) > 0.5f && Mathf.Abs(walkInput) < 0.1f;
        return pushingOpposite || releasedWhileMoving;
    }

    public override void OnEvent(RespawnEvent evt) {
        StartCoroutine(ShieldSequence());
    }

    public void Reset(Vector3 where) {
        // Only moves the digger; velocity and state stay as they are.
        transform.position = where;
    }
}
