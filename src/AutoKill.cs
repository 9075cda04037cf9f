/*
 * Destroys its object after secondsBeforeDeath seconds. When a BoltEntity is attached it uses
 * BoltNetwork.Destroy so peers see it; otherwise it uses a plain local Destroy.
 */
using System.Collections;
using UnityEngine;

public class AutoKill : MonoBehaviour
{
    public float secondsBeforeDeath;

    private void Awake() {
        StartCoroutine(GetComponent<BoltEntity>() != null ? DieSoon() : DieSooner());
    }

    private IEnumerator DieSoon() {
        yield return new WaitForSeconds(secondsBeforeDeath);
        BoltNetwork.Destroy(gameObject);
    }

    private IEnumerator DieSooner() {
        yield return new WaitForSeconds(secondsBeforeDeath);
        Destroy(gameObject);
    }
}
