/*
 * A bat entity that, on its owner, trails a Ghost(Clone) object with a random offset and lag, then
 * destroys itself after a few seconds. The owner pushes its transform into the Bolt state for
 * peers.
 */
using System.Collections;
using UnityEngine;

public class BatBehaviour : Bolt.EntityBehaviour<IBatState> {

    private GameObject ghostPlayer;
    
    public Vector3 offset;

    public float lerpFactor;

    private bool dieInitStarted;

    public override void Attached() {
        ghostPlayer = GameObject.Find("Ghost(Clone)");
        state.SetTransforms(state.Transform, transform);
        lerpFactor = Random.Range(2f, 3f);
        offset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
        dieInitStarted = false;
    }

    public override void SimulateOwner() {
        if (!dieInitStarted) {
            // The flag keeps this to one timer per bat.
            StartCoroutine(Die());
        }
        
        if (ghostPlayer == null) {
            transform.position = Vector3.Lerp(transform.position, new Vector3(12, 10, 0), Time.deltaTime * 0.2f);
            return;
        }

        StartCoroutine(UpdatePosition());
    }

    private IEnumerator Die() {
        dieInitStarted = true;
        // Integer Random.Range excludes the top value, so the wait is 1 to 6 whole real-time
        // seconds.
        yield return new WaitForSecondsRealtime(Random.Range(1, 7));
        BoltNetwork.Destroy(gameObject);
    }

    private IEnumerator UpdatePosition() {
        Vector3 targetPos = ghostPlayer.transform.position + offset;
        // All movement runs at the coroutine's first step; the wait after it does nothing more.
        transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * lerpFactor);
        state.SetTransforms(state.Transform, transform);
        yield return new WaitForSeconds(0.2f);
    }
}
