// Part of the engine stand-in: what the engine's serializer does for scripts. It finds the
// serialized fields, gives null arrays, lists and [Serializable] classes empty instances, copies a
// hierarchy for Instantiate (references inside it point at the copies), and builds objects from
// the prefab (view) files under Resources, which are JSON:
//   {"name", "tag", "layer", "active", "position", "rotation", "scale",
//    "components": [{"type": "MainMenu", "<field>": value, ...}], "children": [ ... ]}
// A child may be {"prefab": "Resources/path", "name", "position", ...}: a copy of that prefab.
// Field values: numbers, strings, bools, enum names, arrays, objects for [Serializable] classes,
// {"ref": "Child/Path", "component": "Type"}, {"asset": "Resources/path"},
// {"clip": "Name", "length": 0.5, "loop": false, "events": [{"time": 0.5, "function": "F"}]},
// or {"new": "Type", "<field>": value} for an engine object such as a Material.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        internal static readonly List<Assembly> ScriptAssemblies = new List<Assembly>();

        // ---- Types and fields

        internal static Type FindType(string name)
        {
            Type found;
            if (s_types.TryGetValue(name, out found))
            {
                return found;
            }
            List<Assembly> assemblies = new List<Assembly>(ScriptAssemblies);
            assemblies.Add(typeof(Object).Assembly);
            foreach (Assembly a in assemblies)
            {
                found = a.GetType(name) ?? a.GetType("UnityEngine." + name);
                if (found == null)
                {
                    foreach (Type t in a.GetTypes())
                    {
                        if (t.Name == name || t.FullName == name)
                        {
                            found = t;
                            break;
                        }
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            s_types[name] = found;
            return found;
        }

        static bool IsSerializableType(Type t, int depth)
        {
            if (depth > 6)
            {
                return false;
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType(), depth + 1);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type e = t.GetGenericArguments()[0];
                return !e.IsArray && !(e.IsGenericType) && IsSerializableType(e, depth + 1);
            }
            if (t.Namespace == "UnityEngine")
            {
                return t.IsValueType || t == typeof(AnimationCurve) || t == typeof(GUIStyle);
            }
            return t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
                && (t.IsClass || t.IsValueType) && t.Assembly != typeof(object).Assembly;
        }

        /// The fields the engine serializes: public or [SerializeField], not static, const,
        /// readonly or [NonSerialized], of a type the engine can store; base classes first.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] found;
            if (s_fields.TryGetValue(type, out found))
            {
                return found;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            Stack<Type> chain = new Stack<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                chain.Push(t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    // Backing fields of auto-properties are skipped even when [field:
                    // SerializeField] marks them, unlike Unity, which serializes such fields.
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || f.Name.Contains("<"))
                    {
                        continue;
                    }
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    if (IsSerializableType(f.FieldType, 0))
                    {
                        list.Add(f);
                    }
                }
            }
            found = list.ToArray();
            s_fields[type] = found;
            return found;
        }

        static object NewInstance(Type t)
        {
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        /// Null arrays, lists and [Serializable] classes (and strings, for objects built from a
        /// view) become empty instances, as after the engine's serializer.
        internal static void FillEmptyFields(object target)
        {
            FillEmptyFields(target, false, 0);
        }

        static void FillEmptyFields(object target, bool strings, int depth)
        {
            if (target == null || depth > 6)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(target);
                if (v == null)
                {
                    if (t == typeof(string))
                    {
                        if (strings)
                        {
                            f.SetValue(target, string.Empty);
                        }
                    }
                    else if (t.IsArray)
                    {
                        f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                    }
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        f.SetValue(target, Activator.CreateInstance(t));
                    }
                    else if (!typeof(Object).IsAssignableFrom(t) && t.IsClass && t != typeof(AnimationCurve) && t != typeof(GUIStyle))
                    {
                        object inst = NewInstance(t);
                        FillEmptyFields(inst, strings, depth + 1);
                        f.SetValue(target, inst);
                    }
                }
                else if (!typeof(Object).IsAssignableFrom(t) && t.IsClass && !t.IsArray && t != typeof(string) && !(t.IsGenericType))
                {
                    FillEmptyFields(v, strings, depth + 1);
                }
                else if (v is IList && !(v is Object))
                {
                    // The elements of arrays and lists are filled as well.
                    foreach (object item in (IList)v)
                    {
                        if (item != null && !(item is Object) && item.GetType().IsClass && !(item is string))
                        {
                            FillEmptyFields(item, strings, depth + 1);
                        }
                    }
                }
            }
        }

        // ---- Instantiate

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            if (source == null)
            {
                // A shallow member copy: arrays, lists and class fields stay shared with the
                // original, unlike Unity, which gives the copy its own serialized values.
                Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.NewInstanceID();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map;
            GameObject root = Clone(source, out map);
            root.name = source.name + "(Clone)";
            if (position.HasValue)
            {
                root.transform.localPosition = position.Value;
                root.transform.localRotation = rotation.Value;
            }
            else
            {
                root.transform.localPosition = source.transform.position;
                root.transform.localRotation = source.transform.rotation;
            }
            Engine.Activate(root);
            return original is Component ? map[original] : root;
        }

        /// Copies a hierarchy as an asset (not yet in the scene); map takes each original to its copy.
        internal static GameObject Clone(GameObject source, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneObjects(source, null, map, pairs);
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                foreach (FieldInfo f in SerializedFields(pair.Key.GetType()))
                {
                    f.SetValue(pair.Value, CopyValue(f.GetValue(pair.Key), map, 0));
                }
                if (pair.Key is Behaviour)
                {
                    ((Behaviour)pair.Value).SetEnabledSilently(((Behaviour)pair.Key).enabled);
                }
            }
            return root;
        }

        static GameObject CloneObjects(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(source.name, true);
            go.tag = source.tag;
            go.layer = source.layer;
            go.m_active = source.m_active;
            map[source] = go;
            go.transform.SetParentKeepLocal(parent);
            foreach (Component c in source.m_components)
            {
                if (c.m_destroyed)
                {
                    continue;
                }
                Component copy = c is Transform ? go.transform : (Component)NewInstance(c.GetType());
                if (!(c is Transform))
                {
                    copy.Attach(go);
                    go.m_components.Add(copy);
                }
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.ChildList())
            {
                if (!child.m_destroyed)
                {
                    CloneObjects(child.gameObject, go.transform, map, pairs);
                }
            }
            return go;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : value;
            }
            Type t = value.GetType();
            // An array of the engine's types (its namespace theirs) is copied below, its references mapped.
            if (t.IsPrimitive || t.IsEnum || value is string || (t.Namespace == "UnityEngine" && !t.IsArray) || depth > 6)
            {
                // An AnimationCurve or GUIStyle is returned as is, so the copy shares it with the
                // original, unlike Unity, which gives each copy its own.
                return value;
            }
            if (t.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    dst.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i);
                }
                return dst;
            }
            if (value is IList && t.IsGenericType)
            {
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    dst.Add(CopyValue(item, map, depth + 1));
                }
                return dst;
            }
            object inst = NewInstance(t);
            foreach (FieldInfo f in SerializedFields(t))
            {
                f.SetValue(inst, CopyValue(f.GetValue(value), map, depth + 1));
            }
            return inst;
        }

        // ---- Views (prefab files)

        internal static GameObject LoadPrefab(string resourcePath, string json, Action<GameObject> cache)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                JsonElement rootJson = doc.RootElement;
                List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
                string defaultName = resourcePath.Substring(resourcePath.LastIndexOf('/') + 1);
                GameObject root = Build(rootJson, null, defaultName, fields);
                cache(root);
                foreach (KeyValuePair<Component, JsonElement> pair in fields)
                {
                    ApplyFields(pair.Key, pair.Value, root);
                    FillEmptyFields(pair.Key, true, 0);
                }
                return root;
            }
        }

        static GameObject Build(JsonElement json, Transform parent, string defaultName, List<KeyValuePair<Component, JsonElement>> fields)
        {
            GameObject go;
            JsonElement v;
            if (json.TryGetProperty("prefab", out v))
            {
                GameObject template = Resources.Load(v.GetString()) as GameObject;
                if (template == null)
                {
                    throw new InvalidOperationException("No prefab at Resources/" + v.GetString());
                }
                Dictionary<Object, Object> map;
                go = Clone(template, out map);
                go.transform.localPosition = template.transform.localPosition;
                go.transform.localRotation = template.transform.localRotation;
                go.transform.localScale = template.transform.localScale;
            }
            else
            {
                go = new GameObject(defaultName, true);
            }
            go.transform.SetParentKeepLocal(parent);
            if (json.TryGetProperty("name", out v)) go.name = v.GetString();
            if (json.TryGetProperty("tag", out v)) go.tag = v.GetString();
            if (json.TryGetProperty("layer", out v)) go.layer = v.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(v.GetString()) : v.GetInt32();
            if (json.TryGetProperty("active", out v)) go.m_active = v.GetBoolean();
            if (json.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), null);
            if (json.TryGetProperty("rotation", out v)) go.transform.localRotation = (Quaternion)Convert(v, typeof(Quaternion), null);
            if (json.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)Convert(v, typeof(Vector3), null);
            if (json.TryGetProperty("components", out v))
            {
                // The n-th entry of a type sets the n-th component of that type (an object may
                // carry several); one the copied prefab lacks is added.
                Dictionary<Type, int> seen = new Dictionary<Type, int>();
                foreach (JsonElement cj in v.EnumerateArray())
                {
                    string typeName = cj.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        throw new InvalidOperationException("No component type " + typeName);
                    }
                    int n;
                    seen.TryGetValue(type, out n);
                    seen[type] = n + 1;
                    Component c = type == typeof(Transform) ? go.transform : System.Linq.Enumerable.ElementAtOrDefault(go.m_components.FindAll(e => e.GetType() == type), n);
                    if (c == null)
                    {
                        c = (Component)NewInstance(type);
                        c.Attach(go);
                        go.m_components.Add(c);
                    }
                    fields.Add(new KeyValuePair<Component, JsonElement>(c, cj));
                }
            }
            if (json.TryGetProperty("children", out v))
            {
                foreach (JsonElement child in v.EnumerateArray())
                {
                    Build(child, go.transform, "GameObject", fields);
                }
            }
            return go;
        }

        static void ApplyFields(object target, JsonElement json, GameObject root)
        {
            foreach (JsonProperty p in json.EnumerateObject())
            {
                if (p.Name == "type" || p.Name == "new" || (p.Name == "clip" && (target is AnimationClip || target is AudioClip)))
                {
                    continue;
                }
                // Any field or writable property of that name is set, including private, readonly
                // or non-serialized ones, unlike Unity, which only restores serialized fields.
                MemberInfo member = FindMember(target.GetType(), p.Name);
                if (member == null)
                {
                    throw new InvalidOperationException(target.GetType().Name + " has no field " + p.Name);
                }
                if (member is FieldInfo)
                {
                    FieldInfo f = (FieldInfo)member;
                    f.SetValue(target, Convert(p.Value, f.FieldType, root));
                }
                else
                {
                    PropertyInfo prop = (PropertyInfo)member;
                    prop.SetValue(target, Convert(p.Value, prop.PropertyType, root));
                }
            }
        }

        static MemberInfo FindMember(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, InstanceFields);
                if (f != null)
                {
                    return f;
                }
                PropertyInfo p = t.GetProperty(name, InstanceFields);
                if (p != null && p.CanWrite)
                {
                    return p;
                }
            }
            return null;
        }

        static float F(JsonElement e, int i)
        {
            return e.GetArrayLength() > i ? e[i].GetSingle() : 0f;
        }

        internal static object Convert(JsonElement e, Type t, GameObject root)
        {
            if (e.ValueKind == JsonValueKind.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (t == typeof(bool))
            {
                return e.ValueKind == JsonValueKind.Number ? e.GetDouble() != 0 : e.GetBoolean();
            }
            if (t.IsEnum)
            {
                if (e.ValueKind == JsonValueKind.Number)
                {
                    return Enum.ToObject(t, e.GetInt64());
                }
                return Enum.Parse(t, e.GetString().Replace('|', ','), true);
            }
            if (t.IsPrimitive)
            {
                double d = e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble();
                return System.Convert.ChangeType(d, t, CultureInfo.InvariantCulture);
            }
            if (t == typeof(Vector2) && e.ValueKind == JsonValueKind.Array) return new Vector2(F(e, 0), F(e, 1));
            if (t == typeof(Vector3) && e.ValueKind == JsonValueKind.Array) return new Vector3(F(e, 0), F(e, 1), F(e, 2));
            if (t == typeof(Vector4) && e.ValueKind == JsonValueKind.Array) return new Vector4(F(e, 0), F(e, 1), F(e, 2), F(e, 3));
            if (t == typeof(Rect) && e.ValueKind == JsonValueKind.Array) return new Rect(F(e, 0), F(e, 1), F(e, 2), F(e, 3));
            if (t == typeof(Color) && e.ValueKind == JsonValueKind.Array) return new Color(F(e, 0), F(e, 1), F(e, 2), e.GetArrayLength() > 3 ? F(e, 3) : 1f);
            if (t == typeof(Quaternion) && e.ValueKind == JsonValueKind.Array)
            {
                return e.GetArrayLength() == 4 ? new Quaternion(F(e, 0), F(e, 1), F(e, 2), F(e, 3)) : Quaternion.Euler(F(e, 0), F(e, 1), F(e, 2));
            }
            if (t == typeof(Bounds) && e.ValueKind == JsonValueKind.Array)
            {
                return new Bounds(new Vector3(F(e, 0), F(e, 1), F(e, 2)), new Vector3(F(e, 3), F(e, 4), F(e, 5)));
            }
            if (t == typeof(LayerMask))
            {
                if (e.ValueKind == JsonValueKind.Number)
                {
                    return (LayerMask)e.GetInt32();
                }
                int mask = 0;
                foreach (JsonElement name in e.EnumerateArray())
                {
                    mask |= 1 << LayerMask.NameToLayer(name.GetString());
                }
                return (LayerMask)mask;
            }
            if (t == typeof(AnimationCurve))
            {
                AnimationCurve curve = new AnimationCurve();
                foreach (JsonElement k in e.EnumerateArray())
                {
                    curve.AddKey(k.GetArrayLength() > 2 ? new Keyframe(F(k, 0), F(k, 1), F(k, 2), F(k, 3)) : new Keyframe(F(k, 0), F(k, 1)));
                }
                return curve;
            }
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                Array a = Array.CreateInstance(et, e.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray())
                {
                    a.SetValue(Convert(item, et, root), i++);
                }
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement item in e.EnumerateArray())
                {
                    list.Add(Convert(item, et, root));
                }
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return ConvertObject(e, t, root);
            }
            object inst = NewInstance(t);
            ApplyFields(inst, e, root);
            return inst;
        }

        static object ConvertObject(JsonElement e, Type t, GameObject root)
        {
            JsonElement v;
            if (e.TryGetProperty("ref", out v))
            {
                string path = v.GetString();
                Transform found = path.Length == 0 || path == "." ? root.transform : root.transform.Find(path);
                if (found == null)
                {
                    throw new InvalidOperationException("No object " + path + " in " + root.name);
                }
                Type want = e.TryGetProperty("component", out v) ? FindType(v.GetString()) : t;
                return Adapt(found.gameObject, want, t);
            }
            if (e.TryGetProperty("asset", out v))
            {
                Object asset = Resources.Load(v.GetString());
                if (asset == null)
                {
                    throw new InvalidOperationException("No asset at Resources/" + v.GetString());
                }
                return asset is GameObject ? Adapt((GameObject)asset, t, t) : asset;
            }
            if (e.TryGetProperty("clip", out v))
            {
                Object clip = (Object)NewInstance(t);
                clip.name = v.GetString();
                ApplyFields(clip, e, root);
                return clip;
            }
            Type type = e.TryGetProperty("new", out v) ? FindType(v.GetString()) : t;
            Object obj = (Object)NewInstance(type);
            ApplyFields(obj, e, root);
            return obj;
        }

        static object Adapt(GameObject go, Type want, Type field)
        {
            if (want == typeof(GameObject) || want == typeof(Object))
            {
                return go;
            }
            Component c = go.GetComponent(want);
            if (c == null)
            {
                throw new InvalidOperationException(go.name + " has no " + want.Name);
            }
            return c;
        }
    }
}
