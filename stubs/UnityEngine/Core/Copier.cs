// Stand-in for the engine's Instantiate: copies a hierarchy, or an asset, the way the engine serializes it,
// with references inside the copied hierarchy pointing at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Copier
    {
        /// <summary>
        /// Plain serializable classes nest at most seven levels deep here, fewer than the ten
        /// levels Unity's serializer allows; fields below that limit are left null.
        /// </summary>
        private const int MaxDepth = 7;
        private static readonly Assembly engine = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject gameObject)
            {
                return (T)(Object)CopyHierarchy(gameObject, out _);
            }
            if (original is Component component)
            {
                CopyHierarchy(component.gameObject, out Dictionary<Object, Object> map);
                return (T)map[component];
            }
            Type type = original.GetType();
            Object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? (Object)Activator.CreateInstance(type, true)
                : (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            Dictionary<Object, Object> assetMap = new Dictionary<Object, Object> { [original] = copy };
            CopyFields(original, copy, assetMap);
            copy.destroyed = false;
            copy.destroyQueued = false;
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        private static GameObject CopyHierarchy(GameObject original, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            List<(Component source, Component copy)> pairs = new List<(Component, Component)>();
            List<GameObject> created = new List<GameObject>();
            GameObject root = CopyObject(original, null, map, pairs, created);
            root.name = original.name + "(Clone)";
            root.transform.localPosition = original.transform.position;
            root.transform.localRotation = original.transform.rotation;
            foreach ((Component source, Component copy) in pairs)
            {
                CopyFields(source, copy, map);
            }
            foreach (GameObject gameObject in created)
            {
                EngineHost.Register(gameObject);
            }
            // Unity sends Awake and OnEnable to an active clone at once, while here OnEnable never
            // runs and a clone made before a scene has loaded is not awoken by this call.
            if (root.activeInHierarchy && EngineHost.sceneLoaded)
            {
                EngineHost.AwakeObject(root);
            }
            return root;
        }

        private static GameObject CopyObject(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs, List<GameObject> created)
        {
            GameObject copy = source.transform is RectTransform
                ? new GameObject(source.name, typeof(RectTransform))
                : new GameObject(source.name);
            EngineHost.Unregister(copy);
            created.Add(copy);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.layer = source.layer;
            copy.tag = source.tag;
            if (!source.activeSelf)
            {
                copy.SetActive(false);
            }
            copy.transform.CopyLocalValues(source.transform);
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            foreach (Component component in source.components)
            {
                if (component is Transform || component.destroyed)
                {
                    continue;
                }
                Component copied = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(copied);
                map[component] = copied;
                pairs.Add((component, copied));
            }
            foreach (Transform child in source.transform.children)
            {
                CopyObject(child.gameObject, copy.transform, map, pairs, created);
            }
            return copy;
        }

        private static void CopyFields(object source, object copy, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in Fields(source.GetType()))
            {
                bool engineField = field.DeclaringType.Assembly == engine || IsEngineAssembly(field.DeclaringType);
                object value = field.GetValue(source);
                field.SetValue(copy, engineField ? CopyEngineValue(value, map) : CopyValue(value, field.FieldType, map, 0));
            }
        }

        private static bool IsEngineAssembly(Type type)
        {
            return type.Assembly.GetName().Name == "Curvy";
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly)
                    {
                        continue;
                    }
                    bool engineField = t.Assembly == engine || IsEngineAssembly(t);
                    if (engineField || ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && Serializable(field.FieldType)))
                    {
                        fields.Add(field);
                    }
                }
            }
            cached = fields.ToArray();
            fieldCache[type] = cached;
            return cached;
        }

        internal static bool Serializable(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && SerializableElement(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return SerializableElement(type.GetGenericArguments()[0]);
            }
            return SerializableElement(type);
        }

        private static bool SerializableElement(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type) || type.Assembly == engine && type.IsValueType)
            {
                return true;
            }
            return type.Assembly != typeof(object).Assembly && !type.IsAbstract && !type.IsArray
                && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                && type.IsDefined(typeof(SerializableAttribute), false);
        }

        // A loaded scene's objects come from serialized data, so no serialized list, array or plain class is null.
        internal static void FillSerializedDefaults(object target, int depth)
        {
            if (depth >= MaxDepth)
            {
                return;
            }
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                Type type = field.FieldType;
                if (type.Assembly == engine || type.IsValueType || typeof(Object).IsAssignableFrom(type) || type == typeof(string) || field.DeclaringType.Assembly == engine)
                {
                    continue;
                }
                object value = field.GetValue(target) ?? CopyValue(null, type, null, depth);
                field.SetValue(target, value);
                if (value is IList list)
                {
                    Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    for (int i = 0; i < list.Count && !element.IsValueType && !typeof(Object).IsAssignableFrom(element) && element != typeof(string); i++)
                    {
                        list[i] = list[i] ?? CopyValue(null, element, null, depth + 1);
                        FillSerializedDefaults(list[i], depth + 1);
                    }
                }
                else if (value != null)
                {
                    FillSerializedDefaults(value, depth + 1);
                }
            }
        }

        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return value is Object obj && map.TryGetValue(obj, out Object mapped) ? mapped : value;
            }
            if (type.IsValueType || type == typeof(string))
            {
                return value;
            }
            if (type.IsArray)
            {
                if (value == null)
                {
                    return Array.CreateInstance(type.GetElementType(), 0);
                }
                Array source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    array.SetValue(CopyValue(source.GetValue(i), type.GetElementType(), map, depth + 1), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                if (value != null)
                {
                    foreach (object item in (IList)value)
                    {
                        list.Add(CopyValue(item, type.GetGenericArguments()[0], map, depth + 1));
                    }
                }
                return list;
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            object copy = Activator.CreateInstance(type, true);
            if (value != null)
            {
                foreach (FieldInfo field in Fields(type))
                {
                    field.SetValue(copy, CopyValue(field.GetValue(value), field.FieldType, map, depth + 1));
                }
            }
            return copy;
        }

        private static object CopyEngineValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case Array source:
                    Array array = (Array)source.Clone();
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(CopyEngineValue(array.GetValue(i), map), i);
                    }
                    return array;
                case IDictionary dictionary:
                    return Activator.CreateInstance(value.GetType(), dictionary);
                case IList source:
                    IList list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in source)
                    {
                        list.Add(CopyEngineValue(item, map));
                    }
                    return list;
                default:
                    return value != null && !value.GetType().IsValueType && value.GetType().IsDefined(typeof(SerializableAttribute), false) && value.GetType().Assembly != typeof(object).Assembly
                        ? CopyValue(value, value.GetType(), map, 0)
                        : value;
            }
        }
    }
}
