/*
 * Drives a networked lava plane. On the controller, InitialPosition eases the height to
 * startHeightOffset and then enables the collider. SimulateController then raises the height along
 * riseCurve in cycles of riseInterval and sets the shake intensity. On every peer, Update follows
 * the camera's x, applies the networked height, adds camera trauma and scales particle emission by
 * that intensity.
 */
using System.Collections;
using Bolt;
using Cinemachine;
using UnityEngine;

public class LavaPlane : EntityEventListener<ILavaState>
{
    private Transform cam;
    private BoxCollider2D col;
    private float lastRiseTime;
    private float lastRiseHeight;

    private ParticleSystem.EmissionModule bubblesEmission;
    private ParticleSystem.EmissionModule embersBackEmission;
    private ParticleSystem.EmissionModule embersFrontEmission;

    private ParticleSystem bubbles;
    private ParticleSystem embersBack;
    private ParticleSystem embersFront;
    public float vibrateIntensity;

    [Header("CameraShake")]
    public AnimationCurve shakeCurve;
    public float shakeFactor;
    [Header("Rising")]
    public AnimationCurve riseCurve;
    public float riseInterval;
    public float startHeightOffset;
    [Header("Particles")]
    public float maxActivity;
    public float minActivity;

    private void Awake() {

        cam = FindObjectOfType<Camera>().transform;
        col = GetComponent<BoxCollider2D>();
        // The collider stays off until InitialPosition finishes, which also holds
        // SimulateController's rising.
        col.enabled = false;
    }

    public override void Attached()
    {
        Transform lava = transform.Find("Lava");
        bubbles = lava.Find("Bubbles").GetComponent<ParticleSystem>();
        embersBack = lava.Find("EmbersBack").GetComponent<ParticleSystem>();
        embersFront = lava.Find("EmbersFront").GetComponent<ParticleSystem>();
        bubblesEmission = bubbles.emission;
        embersBackEmission = embersBack.emission;
        embersFrontEmission = embersFront.emission;
    }

    public override void ControlGained()
    {
        // GdGame.ResetLevel also runs InitialPosition again for each new level.
        StartCoroutine(InitialPosition());
    }

    public IEnumerator InitialPosition()
    {
        col.enabled = false;
        yield return new WaitUntil(() =>
        {
            Vector3 pos = transform.position;
            Vector3 target = new Vector3(cam.position.x, startHeightOffset, 0);
            // Moves 5% of the remaining distance per frame; only y goes into state, and Update
            // sets x. From a height of 10 the sequence is 10, 9.5, 9.025 and so on.
            pos = Vector3.Lerp(pos, target, 0.05f);
            state.Height = pos.y;
            // Finishes within 0.1 of the target, after which the height is snapped exactly.
            return Mathf.Abs(pos.y - startHeightOffset) < 0.1f;
        });
        state.Height = startHeightOffset;
        lastRiseHeight = startHeightOffset;
        lastRiseTime = Time.time;
        bubbles.Clear();
        embersBack.Clear();
        embersFront.Clear();
        col.enabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 position = transform.position;
        position.y = state.Height;
        position.x = cam.position.x;
        transform.position = position;

        float intensity = state.Intensity;
        // Multiplying by deltaTime keeps the trauma added per second independent of frame rate.
        CameraShaker.AddTrauma(intensity * shakeFactor * Time.deltaTime);

        // Intensity 0 gives minActivity and 1 gives maxActivity; both ember systems emit at a
        // quarter of that rate.
        float emRate = minActivity + (maxActivity - minActivity) * intensity;

        bubblesEmission.rateOverTime = new ParticleSystem.MinMaxCurve(emRate);
        embersBackEmission.rateOverTime = new ParticleSystem.MinMaxCurve(emRate * 0.25f);
        embersFrontEmission.rateOverTime = new ParticleSystem.MinMaxCurve(emRate * 0.25f);
    }

    public override void SimulateController()
    {
        if (!col.enabled)
        {
            // The timer is held while the collider is off, so the first cycle starts from zero.
            lastRiseTime = Time.time;
            return;
        }
        float t = Time.time - lastRiseTime;
        // At the end of each interval the current height becomes the new base, so each cycle
        // stacks riseCurve's rise on top of the previous one.
        if (t >= riseInterval)
        {
            lastRiseTime = Time.time;
            lastRiseHeight = state.Height;
            return;
        }
        // Normalised into [0, 1) for the curves.
        t = t / riseInterval;
        state.Height = lastRiseHeight + riseCurve.Evaluate(t);
        state.Intensity = shakeCurve.Evaluate(t);
        vibrateIntensity = shakeCurve.Evaluate(t) * 0.67f;
    }

    public override void Detached()
    {
        vibrateIntensity = 0f;
    }
}
