// Stand-in for the engine's Resources (UnityEngine): loads the files under the Resources root by
// path without extension: .prefab (a view) gives a GameObject; .bytes, .txt, .xml a TextAsset;
// .png, .jpg a Texture2D. A path with no file gives null, as in the engine. Scenes are the views
// under Scenes/.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] s_extensions = { ".prefab", ".bytes", ".txt", ".xml", ".png", ".jpg" };
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        internal static string Root = "Resources";

        internal static void ClearCache()
        {
            s_cache.Clear();
        }

        internal static IEnumerable<Object> LoadedAssets(Type type)
        {
            foreach (Object o in s_cache.Values)
            {
                if (o && type.IsInstanceOfType(o))
                {
                    yield return o;
                }
            }
        }

        public static Object Load(string path)
        {
            Object cached;
            if (s_cache.TryGetValue(path, out cached) && cached)
            {
                return cached;
            }
            foreach (string ext in s_extensions)
            {
                string file = Path.Combine(Root, path + ext);
                if (File.Exists(file))
                {
                    return LoadFile(path, file, ext);
                }
            }
            return null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o = Load(path);
            // Only the first file found for the path, or the cached object, is checked against the
            // type, so a matching asset under another extension gives null, unlike Unity, which
            // looks for an asset of that type.
            return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }

        static Object LoadFile(string path, string file, string ext)
        {
            Object asset;
            if (ext == ".prefab")
            {
                asset = Serializer.LoadPrefab(path, File.ReadAllText(file), go => s_cache[path] = go);
            }
            else if (ext == ".png" || ext == ".jpg")
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                asset = tex;
            }
            else
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            if (!(asset is GameObject))
            {
                asset.name = Path.GetFileNameWithoutExtension(file);
            }
            s_cache[path] = asset;
            return asset;
        }

        internal static GameObject LoadScene(string name)
        {
            return Load("Scenes/" + name) as GameObject;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> kv in new List<KeyValuePair<string, Object>>(s_cache))
            {
                if (kv.Value == assetToUnload && !(kv.Value is GameObject))
                {
                    s_cache.Remove(kv.Key);
                }
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded here and the operation is already finished when it is returned,
            // unlike Unity, which frees unused assets over later frames.
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }
}
