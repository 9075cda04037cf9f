// Stand-in for Unity's plain records: renderers, materials, sprites, the Animator, particle systems
// and the Camera. They hold what the scripts set; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string property, Color color) => colors[property] = color;
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => name == state;
    }

    /// <summary>Holds its parameters; animation assets are not rebuilt, so it stays in its entry state.</summary>
    public class Animator : Behaviour
    {
        public string entryState = "";
        public float speed = 1;
        internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = entryState };
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float rate;
        public int cleared;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() => cleared++;
        public EmissionModule emission => new EmissionModule { system = this };

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public MinMaxCurve rateOverTime { get => new MinMaxCurve(system.rate); set => system.rate = value.constant; }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.components.OfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera") && c.gameObject.activeInHierarchy);
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>Named by a using in the scripts; nothing uses it.</summary>
    public class Light2D { }
}

namespace Cinemachine
{
    using UnityEngine;

    /// <summary>The brain's part is done here: each frame the main camera takes the x and y of the enabled
    /// virtual camera with the highest Priority.</summary>
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int Priority = 10;

        internal static void Place()
        {
            var cam = Camera.main;
            var best = Engine.components.OfType<CinemachineVirtualCamera>().Where(v => v.enabled && v.gameObject.activeInHierarchy)
                .OrderByDescending(v => v.Priority).FirstOrDefault();
            if (cam == null || best == null) return;
            var p = best.transform.position;
            cam.transform.position = new Vector3(p.x, p.y, cam.transform.position.z);
        }
    }
}

namespace XInputDotNetPure
{
    public enum PlayerIndex { One, Two, Three, Four }

    public struct GamePadState
    {
        public bool IsConnected { get; internal set; }
    }

    /// <summary>Device stand-in: no pad is connected, so nothing vibrates.</summary>
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) => new GamePadState { IsConnected = false };
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) { }
    }
}

namespace UnityEngine.InputSystem
{
    using System;

    /// <summary>An action whose value the player holds by name; triggered in the frame it is pressed,
    /// performed raised then, before the frame's Updates.</summary>
    public class InputAction
    {
        static readonly List<InputAction> all = new List<InputAction>();
        static readonly Dictionary<string, float> held = new Dictionary<string, float>();
        public string name;
        bool isEnabled;
        float value, previous;
        public bool triggered { get; private set; }
        public event Action<CallbackContext> performed;
        public struct CallbackContext { }

        public InputAction(string name) { this.name = name; all.Add(this); }
        public void Enable() => isEnabled = true;
        public T ReadValue<T>() where T : struct => (T)(object)value;

        /// <summary>The player's hook: the value held on every action of that name from the next frame.</summary>
        public static void Hold(string name, float v) => held[name] = v;
        public static void ReleaseAll() => held.Clear();
        internal static void Clear() { all.Clear(); held.Clear(); }

        internal static void Tick()
        {
            foreach (var a in all)
            {
                a.previous = a.value;
                a.value = a.isEnabled && held.TryGetValue(a.name, out var v) ? v : 0;
                a.triggered = a.value != 0 && a.previous == 0;
                if (a.triggered) Engine.Guard(() => a.performed?.Invoke(new CallbackContext()));
            }
        }
    }
}
