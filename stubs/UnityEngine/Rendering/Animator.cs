// Stand-in for the engine's Animator and AnimationEvent (UnityEngine): keeps parameters, and when a trigger starts a clip
// the scene gave events to, calls those events' methods on the object's scripts at their times.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Serializable]
    public class AnimationEvent
    {
        public string functionName = "";
        public float floatParameter;
        public int intParameter;
        public string stringParameter = "";
        public Object objectReferenceParameter;
        public float time;
    }

    public class Animator : Behaviour
    {
        [Serializable]
        private class Clip
        {
            public string trigger;
            public string speedParameter;
            public AnimationEvent[] events;
        }

        private List<Clip> clips = new List<Clip>();
        [NonSerialized] private Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] private HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] private Coroutine playing;

        // The scene's part: the clip a trigger starts, and that clip's events (times in clip seconds); the clip plays at the
        // speed held in a float parameter (e.g. "ReloadSpeed"), or at 1 without one.
        public void AddClipEvents(string trigger, string speedParameter, params AnimationEvent[] events)
        {
            clips.RemoveAll(c => c.trigger == trigger);
            clips.Add(new Clip { trigger = trigger, speedParameter = speedParameter, events = events ?? new AnimationEvent[0] });
        }

        public void SetFloat(string name, float value)
        {
            // Any name is stored here and later reads see it, while Unity's Animator only sets
            // parameters its controller defines and warns about any other name.
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            // An unknown name gives 0 here without a message, while Unity also returns 0 but logs
            // that the parameter does not exist.
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }

        /// <summary>
        /// Unlike Unity, which only sets the trigger for the state machine to consume, this starts
        /// the clip registered for the trigger at once, and any clip already playing stops with its
        /// pending events dropped. A trigger with no clip, or one set on a disabled or inactive
        /// Animator, just stays in triggers.
        /// </summary>
        public void SetTrigger(string name)
        {
            triggers.Add(name);
            Clip clip = clips.Find(c => c.trigger == name);
            if (clip == null || !enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            triggers.Remove(name);
            AnimationEventPlayer player = GetComponent<AnimationEventPlayer>();
            if (player == null)
            {
                player = gameObject.AddComponent<AnimationEventPlayer>();
            }
            if (playing != null)
            {
                player.StopCoroutine(playing);
            }
            playing = player.StartCoroutine(Play(clip));
        }

        private IEnumerator Play(Clip clip)
        {
            List<AnimationEvent> pending = clip.events.Where(e => e != null).OrderBy(e => e.time).ToList();
            float clipTime = 0f;
            int next = 0;
            while (next < pending.Count)
            {
                yield return null;
                if (this == null)
                {
                    yield break;
                }
                if (!enabled)
                {
                    continue;
                }
                clipTime += Time.deltaTime * (clip.speedParameter == null ? 1f : GetFloat(clip.speedParameter));
                while (next < pending.Count && pending[next].time <= clipTime)
                {
                    Fire(pending[next]);
                    next++;
                }
            }
            playing = null;
        }

        private void Fire(AnimationEvent animationEvent)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                if (behaviour == null || behaviour is AnimationEventPlayer)
                {
                    continue;
                }
                MethodInfo method = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(m => m.Name == animationEvent.functionName && m.GetParameters().Length <= 1)
                    .OrderByDescending(m => m.GetParameters().Length)
                    .FirstOrDefault();
                if (method == null)
                {
                    continue;
                }
                received = true;
                ParameterInfo[] parameters = method.GetParameters();
                object[] arguments = parameters.Length == 0 ? new object[0] : new[] { Argument(parameters[0].ParameterType, animationEvent) };
                try
                {
                    method.Invoke(behaviour, arguments);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException);
                }
            }
            if (!received)
            {
                Debug.LogError("'" + gameObject.name + "' AnimationEvent '" + animationEvent.functionName + "' has no receiver!");
            }
        }

        private static object Argument(Type type, AnimationEvent animationEvent)
        {
            if (type == typeof(int))
            {
                return animationEvent.intParameter;
            }
            if (type == typeof(float))
            {
                return animationEvent.floatParameter;
            }
            if (type == typeof(string))
            {
                return animationEvent.stringParameter;
            }
            if (type == typeof(AnimationEvent))
            {
                return animationEvent;
            }
            if (animationEvent.objectReferenceParameter != null && type.IsInstanceOfType(animationEvent.objectReferenceParameter))
            {
                return animationEvent.objectReferenceParameter;
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    // Hidden helper the Animator adds to its object, whose coroutines time a clip's events.
    internal sealed class AnimationEventPlayer : MonoBehaviour
    {
    }
}
