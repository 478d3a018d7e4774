// Stand-in for the engine's PlayerPrefs (UnityEngine): typed values by key, kept in a text file under persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out object value) && value is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out object value) && value is float f ? f : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        /// <summary>
        /// Every set rewrites the whole file at once. Unity keeps changes in memory until Save or
        /// quit, and on Windows keeps them in the registry.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = value;
            File.WriteAllLines(loadedFrom, values.Select(pair => (pair.Value is int ? "int\t" : "float\t") + pair.Key + "\t" + System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture)));
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, FileName);
                if (values == null || path != loadedFrom)
                {
                    values = Load(path);
                    loadedFrom = path;
                }
                return values;
            }
        }

        private static Dictionary<string, object> Load(string path)
        {
            Dictionary<string, object> loaded = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return loaded;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length == 3 && parts[0] == "int")
                {
                    loaded[parts[1]] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                }
                else if (parts.Length == 3)
                {
                    loaded[parts[1]] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                }
            }
            return loaded;
        }
    }
}
