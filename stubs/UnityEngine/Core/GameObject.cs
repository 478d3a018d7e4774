// Stand-in for the engine's GameObject: its components, layer, tag, activity and scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal long order;
        [NonSerialized] private bool active = true;
        [NonSerialized] private Transform ownTransform;

        /// <summary>
        /// layer is a plain field that accepts any int here, while Unity rejects values outside 0
        /// to 31.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string can be assigned as the tag here, while Unity throws when the tag is not
        /// defined.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            bool rect = Array.IndexOf(componentTypes, typeof(RectTransform)) >= 0;
            ownTransform = rect ? new RectTransform() : new Transform();
            Attach(ownTransform);
            EngineHost.Register(this);
            foreach (Type type in componentTypes)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = ownTransform; t != null; t = t.parentTransform)
                {
                    if (!t.gameObject.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Scene scene
        {
            get { return new Scene(EngineHost.sceneName, !isAsset && EngineHost.sceneLoaded); }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            EngineHost.ActivityChanged(this);
        }

        internal void Attach(Component component)
        {
            component.ownerObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(ownTransform is RectTransform))
            {
                RectTransform rect = new RectTransform();
                ownTransform.MoveInto(rect);
                components[components.IndexOf(ownTransform)] = rect;
                rect.ownerObject = this;
                ownTransform = rect;
                return rect;
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            EngineHost.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T t && !component.destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T t && !component.destroyed)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return ownTransform.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return ownTransform.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return ownTransform.GetComponentInParent<T>();
        }

        internal void SendCallback(string method, object argument)
        {
            foreach (Component component in components.ToArray())
            {
                if (component is MonoBehaviour behaviour && behaviour.enabled && !behaviour.destroyed)
                {
                    EngineHost.Invoke(behaviour, method, argument);
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name, bool isLoaded)
        {
            this.name = name;
            this.isLoaded = isLoaded;
        }

        public string name { get; }

        public bool isLoaded { get; }
    }
}
