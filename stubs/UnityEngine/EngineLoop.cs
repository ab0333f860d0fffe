// Stand-in for the Unity engine: the frame loop that sends the lifecycle messages (stand-in only API), and Time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        // Exceptions thrown by messages and coroutines: logged, and kept here for tests.
        public static readonly List<Exception> Errors = new List<Exception>();

        public static int FrameCount { get; private set; }

        // One frame: Start, Update, coroutines, scene loads, then the clock moves by Time.deltaTime.
        public static void RunFrame()
        {
            FrameCount++;
            // Each is checked as its turn comes, so one destroyed or deactivated earlier this frame is skipped.
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b && !b.started && b.isActiveAndEnabled))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b && b.started && b.isActiveAndEnabled))
            {
                Send(behaviour, "Update");
            }
            // The list is searched again after each step, so a coroutine waiting on one that just ended
            // goes on this frame; each steps at most once a frame.
            Coroutine next;
            while ((next = coroutines.FirstOrDefault(coroutine => coroutine.steppedFrame != FrameCount && coroutine.Ready)) != null)
            {
                next.Step();
            }
            operations.ForEach(operation => operation.Tick());
            operations.RemoveAll(operation => operation.isDone);
            Time.time = Time.realtimeSinceStartup = FrameCount / 30f;
        }

        // A fresh, empty world for the next test; persistentDataPath is kept.
        public static void Reset()
        {
            // Destroyed as at the end of a run, so OnDestroy lets go of static events.
            foreach (GameObject gameObject in objects.ToArray())
            {
                Object.Destroy(gameObject);
            }
            coroutines.Clear();
            operations.Clear();
            Errors.Clear();
            FrameCount = 0;
            Time.time = Time.realtimeSinceStartup = 0;
            Resources.cache.Clear();
            PlayerPrefs.Drop();
            QualitySettings.SetQualityLevel(0);
            Shader.Clear();
            Application.Defaults();
            SystemInfo.Defaults();
        }

        internal static List<MonoBehaviour> Behaviours() => objects.ToArray().SelectMany(go => go.components.ToArray()).OfType<MonoBehaviour>().ToList();

        internal static void Awake(MonoBehaviour behaviour)
        {
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        // After an object's activation or parent changes: wake what became active, stop what became inactive.
        internal static void HierarchyChanged(GameObject gameObject)
        {
            StopDeadCoroutines();
            AwakeTree(gameObject);
        }

        private static void AwakeTree(GameObject gameObject)
        {
            if (gameObject.activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray().Where(b => !b.awoken))
                {
                    Awake(behaviour);
                }
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    AwakeTree(child.gameObject);
                }
            }
        }

        internal static void StopDeadCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.Where(c => !c.owner || !c.owner.gameObject.activeInHierarchy).ToList())
            {
                coroutine.Stop();
            }
        }

        // Calls the named parameterless method, whatever its access, declared on the type or a base type.
        internal static void Send(object target, string message)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(target.GetType(), message);
            MethodInfo method;
            if (!messages.TryGetValue(key, out method))
            {
                for (Type type = target.GetType(); type != null && method == null; type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            try
            {
                method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e);
        }
    }

    public static class Time
    {
        // The simulated clock: both advance by deltaTime each frame.
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float deltaTime => 1f / 30f;
    }
}
