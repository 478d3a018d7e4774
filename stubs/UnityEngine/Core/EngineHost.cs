// Stand-in for the engine's player loop: scene loading, the life cycle of scripts, fixed steps, frames,
// coroutines and end-of-frame destruction. The host program drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly List<(Object target, double time)> destroyQueue = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static long nextOrder;
        private static bool loading;

        internal static string sceneName = "";
        internal static bool sceneLoaded;

        /// <summary>
        /// Every Step advances time by this fixed amount, unlike the engine, whose frame time
        /// follows the real clock.
        /// </summary>
        public static float FrameTime { get; set; } = 0.02f;

        public static IReadOnlyList<GameObject> SceneObjects
        {
            get { return sceneObjects; }
        }

        public static void Reset()
        {
            foreach (GameObject gameObject in sceneObjects.ToArray())
            {
                gameObject.destroyed = true;
            }
            sceneObjects.Clear();
            routines.Clear();
            destroyQueue.Clear();
            sceneLoaded = false;
            loading = false;
            Time.Reset();
            Input.Reset();
            // The generator is reseeded with zero, so runs repeat exactly; the engine seeds it
            // differently on each start.
            Random.InitState(0);
        }

        public static void BeginLoad(string name)
        {
            Reset();
            sceneName = name;
            loading = true;
        }

        public static void EndLoad()
        {
            loading = false;
            sceneLoaded = true;
            foreach (GameObject gameObject in SceneObjectsSnapshot())
            {
                foreach (Component component in gameObject.components)
                {
                    Copier.FillSerializedDefaults(component, 0);
                }
            }
            foreach (GameObject gameObject in SceneObjectsSnapshot())
            {
                if (!gameObject.isAsset && gameObject.activeInHierarchy)
                {
                    AwakeObject(gameObject);
                }
            }
        }

        public static void MakePrefab(GameObject prefab)
        {
            foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.isAsset = true;
                sceneObjects.Remove(t.gameObject);
            }
        }

        public static void Step()
        {
            Time.BeginFrame(FrameTime);
            RunStarts();
            while (Time.NextFixedStep())
            {
                Call("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            Time.EndFixedSteps();
            UI.PointerInput.Process();
            Call("Update");
            RunRoutines(false);
            Call("LateUpdate");
            // End-of-frame coroutines resume right after LateUpdate here, where the engine resumes
            // them after the frame is rendered.
            RunRoutines(true);
            ProcessDestroys(false);
            Input.EndFrame();
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        internal static GameObject[] SceneObjectsSnapshot()
        {
            return sceneObjects.ToArray();
        }

        internal static void Register(GameObject gameObject)
        {
            gameObject.order = nextOrder++;
            sceneObjects.Add(gameObject);
        }

        internal static void Unregister(GameObject gameObject)
        {
            sceneObjects.Remove(gameObject);
        }

        internal static void ComponentAdded(Component component)
        {
            GameObject owner = component.gameObject;
            if (!loading && !owner.isAsset && owner.activeInHierarchy && component is MonoBehaviour behaviour)
            {
                AwakeBehaviour(behaviour);
            }
        }

        internal static void ParentChanged(Transform transform)
        {
            Transform parent = transform.parentTransform;
            GameObject gameObject = transform.gameObject;
            if (parent != null && parent.gameObject.isAsset && !gameObject.isAsset)
            {
                MakePrefab(gameObject);
            }
            else if (!loading && !gameObject.isAsset && gameObject.activeInHierarchy)
            {
                AwakeObject(gameObject);
            }
        }

        internal static void ActivityChanged(GameObject gameObject)
        {
            if (gameObject.isAsset || loading)
            {
                return;
            }
            if (gameObject.activeInHierarchy)
            {
                AwakeObject(gameObject);
            }
            else
            {
                HashSet<GameObject> inactive = new HashSet<GameObject>();
                foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true))
                {
                    inactive.Add(t.gameObject);
                }
                routines.RemoveAll(routine => inactive.Contains(routine.owner.gameObject));
            }
        }

        internal static void AwakeObject(GameObject root)
        {
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>())
            {
                AwakeBehaviour(behaviour);
            }
        }

        private static void AwakeBehaviour(MonoBehaviour behaviour)
        {
            if (behaviour.awoken || behaviour.destroyed)
            {
                return;
            }
            // Only Awake runs; this stub never sends OnEnable or OnDisable, while the engine sends
            // OnEnable right after Awake.
            behaviour.awoken = true;
            Invoke(behaviour, "Awake", null);
        }

        private static void RunStarts()
        {
            foreach (GameObject gameObject in SceneObjectsSnapshot())
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && Runnable(behaviour))
                    {
                        StartBehaviour(behaviour);
                    }
                }
            }
        }

        private static bool Runnable(MonoBehaviour behaviour)
        {
            return behaviour.awoken && behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy;
        }

        private static void StartBehaviour(MonoBehaviour behaviour)
        {
            if (!behaviour.started)
            {
                behaviour.started = true;
                Invoke(behaviour, "Start", null);
            }
        }

        private static void Call(string method)
        {
            foreach (GameObject gameObject in SceneObjectsSnapshot())
            {
                if (gameObject.destroyed)
                {
                    continue;
                }
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && Runnable(behaviour) && Find(behaviour.GetType(), method, 0) != null)
                    {
                        StartBehaviour(behaviour);
                        if (Runnable(behaviour))
                        {
                            Invoke(behaviour, method, null);
                        }
                    }
                }
            }
        }

        internal static void Invoke(MonoBehaviour behaviour, string method, object argument)
        {
            MethodInfo info = Find(behaviour.GetType(), method, argument == null ? 0 : 1);
            if (info == null)
            {
                return;
            }
            try
            {
                object result = info.Invoke(behaviour, argument == null ? null : new[] { argument });
                if (result is IEnumerator routine)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
        }

        internal static void LogException(Exception e)
        {
            string[] frames = (e.StackTrace ?? "").Split('\n');
            // Only the type, the message and the first three frames outside System are logged, as
            // an error, where the engine logs the whole exception with its stack trace.
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + string.Join("\n", Array.FindAll(frames, frame => !frame.Contains(" System.")).Take(3)));
        }

        private static MethodInfo Find(Type type, string name, int parameters)
        {
            if (methods.TryGetValue((type, name + parameters), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && method.GetParameters().Length == parameters)
                    {
                        found = method;
                        break;
                    }
                }
            }
            methods[(type, name + parameters)] = found;
            return found;
        }

        internal static void StartRoutine(Coroutine coroutine)
        {
            Advance(coroutine);
            if (!coroutine.finished)
            {
                routines.Add(coroutine);
            }
        }

        private static void RunRoutines(bool endOfFrame)
        {
            foreach (Coroutine routine in routines.ToArray())
            {
                if (routine.finished || routine.owner.destroyed || routine.atEndOfFrame != endOfFrame)
                {
                    continue;
                }
                if (routine.waitingFor != null)
                {
                    if (!routine.waitingFor.finished)
                    {
                        continue;
                    }
                    routine.waitingFor = null;
                }
                else if (!endOfFrame && (Time.frameCount < routine.resumeFrame || Time.timeAsDouble < routine.resumeTime))
                {
                    continue;
                }
                Advance(routine);
            }
            routines.RemoveAll(routine => routine.finished || routine.owner.destroyed);
        }

        private static void Advance(Coroutine routine)
        {
            routine.atEndOfFrame = false;
            while (routine.routines.Count > 0)
            {
                IEnumerator current = routine.routines.Peek();
                bool more;
                try
                {
                    more = current.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    routine.finished = true;
                    return;
                }
                if (routine.finished)
                {
                    return;
                }
                if (!more)
                {
                    routine.routines.Pop();
                    continue;
                }
                object yielded = current.Current;
                if (yielded is IEnumerator nested)
                {
                    routine.routines.Push(nested);
                    continue;
                }
                routine.resumeFrame = Time.frameCount + 1;
                routine.resumeTime = 0;
                if (yielded is WaitForSeconds wait)
                {
                    routine.resumeFrame = 0;
                    routine.resumeTime = Time.timeAsDouble + wait.seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                {
                    routine.atEndOfFrame = true;
                }
                else if (yielded is Coroutine other)
                {
                    routine.waitingFor = other;
                }
                return;
            }
            routine.finished = true;
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            if (target.destroyQueued)
            {
                return;
            }
            target.destroyQueued = delay <= 0;
            destroyQueue.Add((target, Time.timeAsDouble + delay));
        }

        private static void ProcessDestroys(bool all)
        {
            while (true)
            {
                int index = destroyQueue.FindIndex(entry => all || entry.time <= Time.timeAsDouble);
                if (index < 0)
                {
                    return;
                }
                Object target = destroyQueue[index].target;
                destroyQueue.RemoveAt(index);
                DestroyNow(target);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed)
            {
                return;
            }
            if (target is GameObject gameObject)
            {
                Transform[] all = gameObject.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in all)
                {
                    foreach (Component component in t.gameObject.components.ToArray())
                    {
                        DestroyComponent(component);
                    }
                }
                gameObject.transform.parentTransform?.children.Remove(gameObject.transform);
                gameObject.transform.parentTransform = null;
                foreach (Transform t in all)
                {
                    t.gameObject.destroyed = true;
                    t.destroyed = true;
                    sceneObjects.Remove(t.gameObject);
                }
            }
            else if (target is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (target is Component component)
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                target.destroyed = true;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is Transform || component.destroyed)
            {
                return;
            }
            if (component is MonoBehaviour behaviour && behaviour.awoken)
            {
                Invoke(behaviour, "OnDestroy", null);
            }
            component.destroyed = true;
        }
    }
}
