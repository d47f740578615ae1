// Stand-in for the game engine, not the engine itself (see README.md): the frame loop, messages,
// coroutines, Destroy, Instantiate and scene loads, written from what the scripts in src/ expect.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the stand-in: the start loads a level and runs frames through it.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// Builds the named level; set by the start and called by every scene load.
        /// </summary>
        public static Action<string> LevelBuilder;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static int building;
        internal static string activeScene = "";

        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<GameObject, float>> pendingDestroys = new List<KeyValuePair<GameObject, float>>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static string sceneToLoad;
        private static float fixedTime;
        private static Collider2D hovered;
        private static Collider2D pressed;

        /// <summary>
        /// Destroys every object, kept ones too, and starts time again from zero.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject obj in objects.ToArray())
            {
                if (obj.transform.parent == null)
                {
                    DestroyNow(obj);
                }
            }
            coroutines.Clear();
            pendingDestroys.Clear();
            sceneToLoad = null;
            fixedTime = 0f;
            hovered = null;
            pressed = null;
            Time.time = 0f;
            Time.frameCount = 0;
            Physics2D.touching.Clear();
            Input.Clear();
        }

        /// <summary>
        /// Destroys every object not kept by DontDestroyOnLoad and has the level builder build the
        /// named level.
        /// </summary>
        public static void LoadLevel(string name)
        {
            sceneToLoad = null;
            foreach (GameObject obj in objects.ToArray())
            {
                if (obj.transform.parent == null && !obj.keepOnLoad)
                {
                    DestroyNow(obj);
                }
            }
            activeScene = name;
            LevelBuilder(name);
            // What the new level's Awake destroyed goes before its first frame.
            DestroyDue();
        }

        internal static void RequestLoad(string name)
        {
            sceneToLoad = name;
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.time += FrameTime;

            while (fixedTime + Time.fixedDeltaTime <= Time.time + 0.0001f)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                // FixedUpdate reaches every enabled behaviour, including ones whose Start has not
                // yet run, since Start is called only after the fixed steps; in Unity a script's
                // Start comes before its first FixedUpdate.
                foreach (MonoBehaviour behaviour in Running())
                {
                    Call(behaviour, "FixedUpdate");
                }
                Physics2D.Step(Time.fixedDeltaTime);
                ResumeCoroutines(true);
            }
            Time.deltaTime = FrameTime;

            MouseMessages();

            foreach (MonoBehaviour behaviour in Running())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in Running())
            {
                if (behaviour.started)
                {
                    Call(behaviour, "Update");
                }
            }

            ResumeCoroutines(false);

            foreach (AudioSource source in Live<AudioSource>().ToArray())
            {
                source.Advance(Time.deltaTime);
            }

            DestroyDue();
            if (sceneToLoad != null)
            {
                LoadLevel(sceneToLoad);
            }
            Input.EndFrame();
        }

        private static void DestroyDue()
        {
            foreach (KeyValuePair<GameObject, float> due in pendingDestroys.ToArray())
            {
                if (due.Value <= Time.time + 0.0001f)
                {
                    pendingDestroys.Remove(due);
                    DestroyNow(due.Key);
                }
            }
        }

        private static MonoBehaviour[] Running()
        {
            return Live<MonoBehaviour>().Where(b => b.enabled).ToArray();
        }

        internal static IEnumerable<T> Live<T>(bool includeInactive = false)
        {
            return components.Where(c => !c.destroyed && (includeInactive || c.gameObject.activeInHierarchy)).OfType<T>();
        }

        /// <summary>
        /// Calls the named message on the behaviour if it has one, private or public; an exception
        /// in it is logged as an error. Returns whether the behaviour has the message.
        /// </summary>
        internal static bool Call(MonoBehaviour behaviour, string message, params object[] args)
        {
            Type type = behaviour.GetType();
            string key = type.FullName + "." + message + "/" + args.Length;
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                methods[key] = method;
            }
            if (method == null)
            {
                return false;
            }
            try
            {
                object result = method.Invoke(behaviour, args);
                if (result is IEnumerator routine)
                {
                    StartCoroutine(behaviour, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
            return true;
        }

        private static void LogException(Exception e)
        {
            string where = e.StackTrace?.Split('\n')[0].Trim();
            Debug.LogError($"{e.GetType().Name}: {e.Message} {where}");
        }

        private static void SendToAll(GameObject target, string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToArray())
            {
                Call(behaviour, message, args);
            }
        }

        internal static void SendTrigger(GameObject target, string message, Collider2D other)
        {
            SendToAll(target, message, other);
        }

        // The top enabled collider under the mouse (nearest the camera; the later made on a tie)
        // gets the mouse messages.
        private static void MouseMessages()
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return;
            }
            Vector3 point = camera.ScreenToWorldPoint(Input.mousePosition);
            Collider2D top = Physics2D.OverlapPointAll(point).Reverse().OrderBy(c => c.transform.position.z).FirstOrDefault();

            if (top != hovered)
            {
                if (hovered != null)
                {
                    SendToEnabled(hovered.gameObject, "OnMouseExit");
                }
                hovered = top;
                if (top != null)
                {
                    SendToEnabled(top.gameObject, "OnMouseEnter");
                }
            }
            if (hovered != null)
            {
                SendToEnabled(hovered.gameObject, "OnMouseOver");
            }

            if (Input.GetMouseButtonDown(0) && hovered != null)
            {
                pressed = hovered;
                SendToEnabled(pressed.gameObject, "OnMouseDown");
            }
            else if (pressed != null && Input.GetMouseButton(0))
            {
                SendToEnabled(pressed.gameObject, "OnMouseDrag");
            }
            if (pressed != null && !Input.GetMouseButton(0))
            {
                GameObject released = pressed.gameObject;
                pressed = null;
                SendToEnabled(released, "OnMouseUp");
            }
        }

        private static void SendToEnabled(GameObject target, string message)
        {
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToArray())
            {
                Call(behaviour, message);
            }
        }

        internal static void Attach(GameObject obj, Component component)
        {
            component.gameObject = obj;
            obj.components.Add(component);
            components.Add(component);
            if (component is MonoBehaviour behaviour && building == 0 && obj.wasActive)
            {
                Wake(behaviour);
            }
        }

        private static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.destroyed)
            {
                Call(behaviour, "OnEnable");
            }
        }

        /// <summary>
        /// Wakes behaviours whose objects have become active in the hierarchy, and stops the
        /// coroutines of those that have become inactive.
        /// </summary>
        internal static void RefreshActive(GameObject obj)
        {
            if (building > 0 || obj.destroyed)
            {
                return;
            }
            bool active = obj.activeInHierarchy;
            if (active && !obj.wasActive)
            {
                obj.wasActive = true;
                foreach (MonoBehaviour behaviour in obj.components.OfType<MonoBehaviour>().ToArray())
                {
                    Wake(behaviour);
                }
            }
            else if (!active && obj.wasActive)
            {
                obj.wasActive = false;
                foreach (MonoBehaviour behaviour in obj.components.OfType<MonoBehaviour>())
                {
                    StopAllCoroutines(behaviour);
                }
            }
            foreach (Transform child in obj.transform.children.ToArray())
            {
                RefreshActive(child.gameObject);
            }
        }

        internal static void ScheduleDestroy(GameObject obj, float time)
        {
            pendingDestroys.Add(new KeyValuePair<GameObject, float>(obj, time));
        }

        internal static void DestroyNow(GameObject obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            CollectTree(obj, tree);
            foreach (GameObject part in tree)
            {
                foreach (MonoBehaviour behaviour in part.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (behaviour.awoken)
                    {
                        Call(behaviour, "OnDestroy");
                    }
                }
            }
            obj.transform.parent?.children.Remove(obj.transform);
            foreach (GameObject part in tree)
            {
                part.destroyed = true;
                objects.Remove(part);
                foreach (Component component in part.components)
                {
                    component.destroyed = true;
                    components.Remove(component);
                    if (component is MonoBehaviour behaviour)
                    {
                        StopAllCoroutines(behaviour);
                    }
                }
            }
        }

        private static void CollectTree(GameObject obj, List<GameObject> tree)
        {
            tree.Add(obj);
            foreach (Transform child in obj.transform.children)
            {
                CollectTree(child.gameObject, tree);
            }
        }

        /// <summary>
        /// Copies the original's hierarchy; each component copy gets the original's serialized
        /// fields, with references into the copied hierarchy pointed at their copies.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent, Vector3? position, Quaternion rotation)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            building++;
            GameObject root = CopyTree(original, copies);
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Key is Component source && !(source is Transform))
                {
                    CopyFields(source, (Component)pair.Value, copies);
                }
            }
            root.name = original.name + "(Clone)";
            root.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation;
            }
            building--;
            RefreshActive(root);
            return root;
        }

        private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(original.name);
            copy.tag = original.tag;
            copy.layer = original.layer;
            copy.activeSelfValue = original.activeSelfValue;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (Component component in original.components.Skip(1))
            {
                Component added = (Component)Activator.CreateInstance(component.GetType(), true);
                Attach(copy, added);
                copies[component] = added;
            }
            foreach (Transform child in original.transform.children)
            {
                CopyTree(child.gameObject, copies).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> copies)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    {
                        field.SetValue(target, CopyValue(field.GetValue(source), copies));
                    }
                }
            }
        }

        /// <summary>
        /// Only Objects inside the copied tree are remapped and only generic lists are copied;
        /// arrays and plain serializable class instances come back as the same reference, so
        /// original and copy share them, unlike Unity's Instantiate, which copies serialized arrays
        /// and serializable classes.
        /// </summary>
        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object obj && copies.TryGetValue(obj, out Object copy))
            {
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copied = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copied.Add(CopyValue(item, copies));
                }
                return copied;
            }
            return value;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null && !coroutine.done)
            {
                coroutine.done = true;
                coroutines.Remove(coroutine);
                (coroutine.routine as IDisposable)?.Dispose();
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in coroutines.Where(c => c.owner == (object)owner).ToArray())
            {
                StopCoroutine(coroutine);
            }
        }

        private static void Advance(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.done = true;
                    coroutines.Remove(coroutine);
                    return;
                }
            }
            catch (Exception e)
            {
                LogException(e);
                StopCoroutine(coroutine);
                return;
            }
            coroutine.waitingOn = coroutine.routine.Current;
            coroutine.frame = Time.frameCount;
            if (coroutine.waitingOn is WaitForSeconds wait)
            {
                coroutine.resumeAt = Time.time + wait.seconds;
            }
        }

        private static void ResumeCoroutines(bool fixedStep)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.done)
                {
                    continue;
                }
                object waitingOn = coroutine.waitingOn;
                bool ready;
                if (fixedStep)
                {
                    ready = waitingOn is WaitForFixedUpdate;
                }
                else if (waitingOn is WaitForSeconds)
                {
                    ready = Time.time + 0.0001f >= coroutine.resumeAt;
                }
                else if (waitingOn is Coroutine inner)
                {
                    ready = inner.done;
                }
                else
                {
                    ready = !(waitingOn is WaitForFixedUpdate) && Time.frameCount > coroutine.frame;
                }
                if (ready)
                {
                    Advance(coroutine);
                }
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingOn;
        internal float resumeAt;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate
    {
    }

    public static class Time
    {
        /// <summary>
        /// time grows by exactly FrameTime per frame whatever real time passes, and fixedDeltaTime
        /// is fixed at 0.02 with no setter, unlike Unity, where time follows the real clock and
        /// fixedDeltaTime can be set.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = Engine.FrameTime;
        public static float fixedDeltaTime { get; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Logs are plain lines on standard output, with warnings and errors marked only by a
        /// prefix and no stack trace or context object as Unity keeps.
        /// </summary>
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("WARNING: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("ERROR: " + message);
        }
    }

    public static class Application
    {
        public static bool isPlaying
        {
            get { return true; }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.activeScene };
        }

        /// <summary>
        /// The load happens at the end of the frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            // Any name is accepted and handed to LevelBuilder at the end of the frame, unlike
            // Unity, which logs an error and loads nothing for a scene not in the build.
            Engine.RequestLoad(sceneName);
        }
    }
}
