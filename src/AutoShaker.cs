/*
 * Adds one burst of camera trauma on start, then removes itself.
 */
using UnityEngine;

public class AutoShaker : MonoBehaviour
{
    public float shakeAmount;
    public float max;

    void Start()
    {
        CameraShaker.AddTrauma(shakeAmount, max);
        Destroy(this);
    }
}
