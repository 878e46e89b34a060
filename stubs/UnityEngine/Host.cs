// Stands in for Unity's player loop: the host runs one frame a call (starts, updates, coroutines, end of frame),
// with stand-in time and the input the host set for that frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        private sealed class Routine
        {
            public MonoBehaviour Owner;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public object Wait;
            public int Frame;
            public float Until;
        }

        internal static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly List<Routine> Routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        /// Runs one frame and advances the stand-in time by 1/60 s.
        public static void Frame()
        {
            Time.frameCount++;
            var behaviours = GameObject.All.ToList().SelectMany(g => g.components.ToList()).OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started && Alive(b)))
            {
                behaviour.started = true;
                Invoke(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(b => b.started && Alive(b))) Invoke(behaviour, "Update");
            Resume(r => !(r.Wait is WaitForEndOfFrame) && Ready(r));
            Resume(r => r.Wait is WaitForEndOfFrame);
            foreach (var obj in PendingDestroy.ToList()) Object.DestroyImmediate(obj);
            PendingDestroy.Clear();
            Time.time += Time.deltaTime;
            Input.Clear();
        }

        /// Destroys every object and coroutine, for a new scene.
        public static void Reset()
        {
            foreach (var gameObject in GameObject.All.ToList()) Object.DestroyImmediate(gameObject);
            Routines.Clear();
            PendingDestroy.Clear();
            Input.Clear();
        }

        internal static void Awake(Component component)
        {
            if (component is MonoBehaviour behaviour && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Invoke(behaviour, "Awake");
            }
        }

        internal static void AwakeTree(GameObject gameObject)
        {
            foreach (var component in gameObject.components.ToList()) Awake(component);
            foreach (var child in gameObject.transform.children.ToList())
            {
                if (child.gameObject.activeSelf) AwakeTree(child.gameObject);
            }
        }

        private static bool Alive(MonoBehaviour behaviour) => behaviour.awoken && !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        /// Calls a message such as Awake, Start or Update; an exception is logged, as Unity does.
        internal static void Invoke(MonoBehaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!Methods.TryGetValue(key, out var method))
            {
                for (var type = behaviour.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Methods[key] = method;
            }
            try
            {
                // A Start declared as IEnumerator is only called here and its enumerator is
                // dropped, whereas Unity runs it as a coroutine.
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var entry = new Routine { Owner = owner };
            entry.Stack.Push(routine);
            Routines.Add(entry);
            Step(entry);
            // The returned Coroutine is not tied to the routine: yielding it resumes the caller on
            // the next frame, whereas in Unity it waits until that coroutine ends.
            return new Coroutine();
        }

        private static bool Ready(Routine routine)
        {
            switch (routine.Wait)
            {
                case WaitForSeconds _: return Time.time >= routine.Until;
                case WWW request: return request.isDone;
                default: return Time.frameCount > routine.Frame;
            }
        }

        private static void Resume(Func<Routine, bool> due)
        {
            foreach (var routine in Routines.Where(due).ToList())
            {
                if (routine.Owner == null || !routine.Owner.gameObject.activeInHierarchy) Routines.Remove(routine);
                else if (Routines.Contains(routine)) Step(routine);
            }
        }

        /// Runs a coroutine to its next yield; a nested enumerator runs at once and its parent goes on when it ends.
        private static void Step(Routine routine)
        {
            while (true)
            {
                var top = routine.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Routines.Remove(routine);
                    return;
                }
                if (!more)
                {
                    routine.Stack.Pop();
                    if (routine.Stack.Count == 0)
                    {
                        Routines.Remove(routine);
                        return;
                    }
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    routine.Stack.Push(nested);
                    continue;
                }
                routine.Wait = top.Current;
                routine.Frame = Time.frameCount;
                if (top.Current is WaitForSeconds wait) routine.Until = Time.time + wait.Seconds;
                return;
            }
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is a fixed step here; Unity measures the time the last frame took.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time { get; internal set; }
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        Escape,
        R,
        T
    }

    public struct Touch
    {
        public int fingerId;
    }

    /// The host sets the pointer, a press and keys down for the next frame; they are cleared after it.
    public static class Input
    {
        private static bool _mouseDown;
        private static readonly HashSet<KeyCode> Keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButtonDown(int button) => button == 0 && _mouseDown;
        public static bool GetKeyDown(KeyCode key) => Keys.Contains(key);
        public static Touch GetTouch(int index) => new Touch { fingerId = index };

        public static void Press(Vector3 position)
        {
            mousePosition = position;
            _mouseDown = true;
        }

        public static void PressKey(KeyCode key) => Keys.Add(key);

        internal static void Clear()
        {
            _mouseDown = false;
            Keys.Clear();
        }
    }
}
