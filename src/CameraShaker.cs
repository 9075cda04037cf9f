/*
 * Shakes its transform from a decaying trauma value and handles gamepad rumble. One instance
 * registers as the static target, so AddTrauma calls from anywhere feed it. Update drains trauma
 * each frame and turns its square into a pixel-snapped Perlin offset. Static helpers rumble every
 * connected pad, and destroying the object stops the rumble.
 */
using System.Collections;
using Bolt.Utils;
using UnityEngine;
using XInputDotNetPure;

public class CameraShaker : MonoBehaviour
{
    
    private static CameraShaker instance;

    public float traumaLoss = 0.7f; // to percent per second
    public float maxShakeY = 1f;
    public float maxShakeX = 1f;

    private LavaPlane lava;

    private float trauma;

    private bool playerIndexSet;
    private PlayerIndex playerIndex;
    private GamePadState gamepadState;
    private GamePadState prevState;
    
    public float vibrateIntensity;

    void Start() {
        if (instance == null) {
            instance = this;
        }
        else {
            Destroy(this);
        }
        
        if (!playerIndexSet || !prevState.IsConnected) {
            // The loop does not stop at a match, so the highest-numbered connected pad wins.
            for (int i = 0; i < 4; ++i) {
                PlayerIndex testPlayerIndex = (PlayerIndex)i;
                GamePadState testState = GamePad.GetState(testPlayerIndex);
                if (testState.IsConnected) {
                    playerIndex = testPlayerIndex;
                    playerIndexSet = true;
                }
            }
        }
        prevState = gamepadState;
        gamepadState = GamePad.GetState(playerIndex);
    }

    void Update()
    {
        trauma = Mathf.Clamp01(trauma - traumaLoss * Time.deltaTime);
        // Below the threshold the last offset is left in place.
        if (trauma <= 0.01f) {
            return;
        }
        // Squaring makes small trauma barely visible: trauma 0.5 gives a shake of 0.25.
        var shake = trauma * trauma;
        var offsetX = Mathf.PerlinNoise(13, Time.time * 20) * 2 - 1;
        var offsetY = Mathf.PerlinNoise(14, Time.time * 20) * 2 - 1;
        // Ceil snaps to whole pixels: shake 0.25, noise 0.4, maxShakeX 1 and 16 pixels per unit
        // give 1.6, which rounds up to 2, so the offset is 0.125 units.
        transform.localPosition = new Vector3(
            Mathf.Ceil(maxShakeX * shake * offsetX * App.pixelPerUnit) / App.pixelPerUnit, 
            Mathf.Ceil(maxShakeY * shake * offsetY * App.pixelPerUnit) / App.pixelPerUnit, 
            0);
        
        
        StartCoroutine(GamepadVibration());
        

    }

    private void AddTraumaToInstance(float amount, float max) {
        // Trauma already above this call's cap is left alone rather than lowered; trauma 0.3,
        // amount 0.5 and max 0.6 give 0.6.
        if (trauma > max || amount < 0) {
            return;
        }

        trauma = Mathf.Clamp(trauma + amount, 0, max);
    }

    public static void AddTrauma(float amount) {
        if (instance == null) {
            return;
        }

        instance.AddTraumaToInstance(amount, 1);
    }

    public static void AddTrauma(float amount, float max) {
        if (instance == null) {
            return;
        }

        instance.AddTraumaToInstance(amount, max);
    }

    IEnumerator GamepadVibration() {
        if (lava == null) {
            // The lava object is looked up by name and cached once found.
            var go = GameObject.Find("LavaPlane(Clone)");
            if (go != null) {
                lava = go.FindComponent<LavaPlane>();
                vibrateIntensity = lava.vibrateIntensity;
            }
        }
        
        var vibrateInterval = 0.1f;
        
        yield return new WaitForSeconds(vibrateInterval);
    }
    
    public static IEnumerator GamePadVibrationInSeconds(float durationInSeconds) {
        // Pads rumble one after another, so the total time is the duration times the number of
        // connected pads.
        for (int i = 0; i < 4; ++i) {
            PlayerIndex testPlayerIndex = (PlayerIndex)i;
            GamePadState testState = GamePad.GetState(testPlayerIndex);
            if (testState.IsConnected)
            {
                GamePad.SetVibration(testPlayerIndex, 1, 1);
                
                yield return new WaitForSecondsRealtime(durationInSeconds);
                
                GamePad.SetVibration(testPlayerIndex, 0, 0);
            }
        }
    }

    void OnDestroy() {
        for (int i = 0; i < 4; ++i) {
            PlayerIndex testPlayerIndex = (PlayerIndex)i;
            GamePadState testState = GamePad.GetState(testPlayerIndex);
            if (testState.IsConnected) {
                GamePad.SetVibration(testPlayerIndex, 0, 0);
            }
        }
    }
}
