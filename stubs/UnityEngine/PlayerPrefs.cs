// Stand-in for the engine's PlayerPrefs (UnityEngine): int, float and string values kept in
// memory and written by Save (and on quit) to PlayerPrefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        internal static void Reload()
        {
            s_values.Clear();
            if (!File.Exists(FilePath))
            {
                return;
            }
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
            {
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    string type = p.Value.GetProperty("t").GetString();
                    JsonElement v = p.Value.GetProperty("v");
                    if (type == "i")
                    {
                        s_values[p.Name] = v.GetInt32();
                    }
                    else if (type == "f")
                    {
                        s_values[p.Name] = v.GetSingle();
                    }
                    else
                    {
                        s_values[p.Name] = v.GetString();
                    }
                }
            }
        }

        public static void Save()
        {
            using (FileStream fs = File.Create(FilePath))
            using (Utf8JsonWriter w = new Utf8JsonWriter(fs, new JsonWriterOptions { Indented = true }))
            {
                w.WriteStartObject();
                foreach (KeyValuePair<string, object> kv in s_values)
                {
                    w.WriteStartObject(kv.Key);
                    if (kv.Value is int)
                    {
                        w.WriteString("t", "i");
                        w.WriteNumber("v", (int)kv.Value);
                    }
                    else if (kv.Value is float)
                    {
                        w.WriteString("t", "f");
                        w.WriteNumber("v", (float)kv.Value);
                    }
                    else
                    {
                        w.WriteString("t", "s");
                        w.WriteString("v", (string)kv.Value);
                    }
                    w.WriteEndObject();
                }
                w.WriteEndObject();
            }
        }

        public static bool HasKey(string key)
        {
            return s_values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            s_values.Remove(key);
        }

        public static void DeleteAll()
        {
            s_values.Clear();
        }

        public static void SetInt(string key, int value)
        {
            s_values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            s_values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            s_values[key] = value ?? string.Empty;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return s_values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return s_values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return s_values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }
    }
}
