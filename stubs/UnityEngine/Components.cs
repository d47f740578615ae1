// Stand-in for the game engine, not the engine itself (see README.md): input, camera, audio,
// renderers, attributes, events and text, written from what the scripts in src/ expect. No mouse,
// screen or audio device is rebuilt: these keep the state that the host and the scripts set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27
    }

    public enum SendMessageOptions
    {
        DontRequireReceiver
    }

    /// <summary>
    /// The host sets the mouse, the buttons held and the keys pressed before each frame; a press
    /// reads as "down" only in the frame it happened.
    /// </summary>
    public static class Input
    {
        private static readonly bool[] held = new bool[3];
        private static readonly bool[] heldBefore = new bool[3];
        private static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int button)
        {
            return held[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return held[button] && !heldBefore[button];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysPressed.Contains(key);
        }

        public static void SetMouse(Vector3 screenPosition)
        {
            mousePosition = screenPosition;
        }

        public static void SetButton(int button, bool down)
        {
            held[button] = down;
        }

        public static void PressKey(KeyCode key)
        {
            keysPressed.Add(key);
        }

        internal static void EndFrame()
        {
            Array.Copy(held, heldBefore, held.Length);
            keysPressed.Clear();
        }

        internal static void Clear()
        {
            Array.Clear(held, 0, held.Length);
            Array.Clear(heldBefore, 0, heldBefore.Length);
            keysPressed.Clear();
            mousePosition = Vector3.zero;
        }
    }

    /// <summary>
    /// An orthographic camera over a screen of 1920 by 1080 pixels.
    /// </summary>
    public class Camera : Behaviour
    {
        public const int ScreenWidth = 1920;
        public const int ScreenHeight = 1080;
        public float orthographicSize = 5f;

        public static Camera main
        {
            get { return Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            float unit = 2f * orthographicSize / ScreenHeight;
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (screen.x - ScreenWidth / 2f) * unit, centre.y + (screen.y - ScreenHeight / 2f) * unit, centre.z + screen.z);
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
        public int sortingOrder;
    }

    /// <summary>
    /// Keeps the parameters set on it; there is no animation.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetTrigger(string name) { parameters[name] = true; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public enum AudioRolloffMode
    {
        Logarithmic
    }

    /// <summary>
    /// No sound is made: a playing source's time runs with the game's, and one that does not loop
    /// stops when it reaches the clip's length.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float time;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            time = 0f;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        internal void Advance(float deltaTime)
        {
            if (!isPlaying)
            {
                return;
            }
            time += deltaTime * pitch;
            if (time >= clip.length)
            {
                if (loop)
                {
                    time %= clip.length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }

    /// <summary>
    /// Editor drawing: draws nothing here.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The level has no event system and no UI, so current stays null.
    /// </summary>
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; private set; }

        public bool IsPointerOverGameObject()
        {
            return false;
        }
    }
}

namespace UnityEngine.UI
{
    // The scripts import this namespace but use nothing from it; a namespace needs a type to
    // reach another assembly.
    internal static class Unused
    {
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component
    {
        public string text;
    }
}
