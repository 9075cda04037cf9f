/*
 * Moves a ball on a chain that trails ghostTransform. Each Simulate call applies gravity, lays the
 * child links along a sagging curve, steps the position, pushes the ball out of terrain with a
 * bounce, and pulls it back when the chain is overstretched. The returned vector is the pull on
 * the other end, and it is zero while the chain is slack.
 */
using UnityEngine;

[ExecuteAlways] 
public class BallBody : MonoBehaviour {

    public float chainLength;

    public Vector2 velocity;
    public float gravityScale;
    public float maxVelocity;
    public float radius = 0.47f;
    public float bouncyness;

    private Collider2D[] terrainColliders = new Collider2D[5];
    private int terrainMask;

    public Transform ghostTransform; 

    private void Awake() {
        // Both the Terrain and Default layers count as ground for the collision tests.
        terrainMask = 1 << LayerMask.NameToLayer("Terrain") | 1 << LayerMask.NameToLayer("Default");
    }

    public Vector2 Simulate() {
        velocity.y -= 10 * Time.fixedDeltaTime * gravityScale;
        var ballPos = transform.position;
        var ghostPos = ghostTransform.position;

        int i = 1;
        foreach (Transform link in transform) {
            // Links use the start-of-step position, and the fractions stay inside 0..1: with three
            // links p is 0.2, 0.4 and 0.6.
            var linkPos = FindChainLinkPos(ballPos, ghostPos, i / ((float) transform.childCount + 2));
            link.position = linkPos;
            i++;
        }

        var dX = velocity.x * Time.fixedDeltaTime;
        var dY = velocity.y * Time.fixedDeltaTime;
        transform.position += new Vector3(dX, dY, 0);

        var col = CheckCollisions();
        transform.position += (Vector3) col;
        if (col != Vector2.zero) {
            velocity = Vector2.Reflect(velocity, col.normalized) * bouncyness;
        }

        var distToGhost = (ballPos - ghostPos).magnitude;
        var ghostForce = Vector2.zero;
        if (distToGhost > chainLength) {
            var dir = (ballPos - ghostPos);
            // dir is not normalized, so the pull grows with both distance and overshoot: with a
            // chain of 3 and a distance of 4, a velocity of 4 is removed along dir.
            velocity -= (Vector2) dir * (distToGhost - chainLength);
        
            ghostForce = dir;
        }
        
        if (velocity.magnitude > maxVelocity) {
            velocity = velocity.normalized * maxVelocity;
        }

        return ghostForce;
    }
    
    // p is a value between 0 and 1

    private Vector3 FindChainLinkPos(Vector3 ballPos, Vector3 ghostPos, float p) {
        var dX = ballPos.x - ghostPos.x;
        var dY = ballPos.y - ghostPos.y;

        // The divisor puts f at roughly 1 when p is 1, since cosh(1) - 1 is about 0.543.
        p = Mathf.Pow(p, 0.75f);
        
        // f(x) = (cosh(x) - 1) / k
        // k = 0.538

        double f = (System.Math.Cosh(p) - 1) / 0.538;

        // Both branches measure the sag from the lower endpoint, so the curve stays flat near
        // whichever end hangs lowest.
        if (dY > 0) {
            return new Vector3(
                ballPos.x + dX*p - dX, 
                ballPos.y + (float) f*dY - dY, 
                ballPos.z + 0.1f
            );
        }
        
        return new Vector3(
            ballPos.x - dX*p, 
            ballPos.y - (float) f*dY, 
            ballPos.z + 0.1f
        );
        
    }

    private Vector2 CheckCollisions() {
        var pos = (Vector2) transform.position;
        var count = Physics2D.OverlapCircleNonAlloc(pos, radius, terrainColliders, terrainMask);

        var amount = Vector2.zero;
        
        for (int i = 0; i < count; i++) {
            var c = terrainColliders[i];
            // A collider that contains the point gives zero distance, and its normalized offset
            // then adds nothing.
            var cPos = Physics2D.ClosestPoint(pos, c);
            var dPos = pos - cPos;
            var dist = dPos.magnitude;
            if (dist < radius) {
                amount = amount + dPos.normalized * (radius - dist);
            }
        }

        return amount;
    }
}
