// Stand-in for the engine's JsonUtility (UnityEngine): JSON over the public and [SerializeField] instance fields the engine serializes.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions compact = Options(false);
        private static readonly JsonSerializerOptions pretty = Options(true);

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            return JsonSerializer.Deserialize<T>(json, compact);
        }

        private static JsonSerializerOptions Options(bool indented)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(KeepSerializedFields);
            return new JsonSerializerOptions
            {
                WriteIndented = indented,
                IndentSize = 4,
                IncludeFields = true,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = resolver
            };
        }

        // Replaces the default members of each object type by the fields the engine would serialize, base class first.
        private static void KeepSerializedFields(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            typeInfo.Properties.Clear();
            List<Type> chain = new List<Type>();
            for (Type t = typeInfo.Type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Auto-property backing fields are always skipped, even with [field:
                    // SerializeField], which Unity serializes.
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || field.Name.Contains('<'))
                    {
                        continue;
                    }
                    Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.IsGenericType ? field.FieldType.GetGenericArguments()[0] : field.FieldType;
                    // Fields holding engine objects, alone or in an array or list, are left out
                    // here, whereas Unity writes them as instance IDs.
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || !Copier.Serializable(field.FieldType) || typeof(Object).IsAssignableFrom(element))
                    {
                        continue;
                    }
                    FieldInfo captured = field;
                    JsonPropertyInfo property = typeInfo.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    property.Get = target => captured.GetValue(target);
                    property.Set = (target, value) => captured.SetValue(target, value);
                    typeInfo.Properties.Add(property);
                }
            }
        }
    }
}
