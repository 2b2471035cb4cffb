// Part of the engine stand-in: finds and calls a script's message methods by name (Update,
// SendMessage targets, Invoke targets), on the most derived type first, public or not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, MethodInfo[]> s_cache = new Dictionary<string, MethodInfo[]>();

        static MethodInfo[] Candidates(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + "|" + name;
            MethodInfo[] found;
            if (!s_cache.TryGetValue(key, out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
                        {
                            list.Add(m);
                        }
                    }
                }
                found = list.ToArray();
                s_cache[key] = found;
            }
            return found;
        }

        static MethodInfo Pick(Type type, string name, object arg, out bool passArg)
        {
            passArg = false;
            MethodInfo noArg = null;
            foreach (MethodInfo m in Candidates(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1)
                {
                    Type pt = ps[0].ParameterType;
                    if (arg == null ? !pt.IsValueType || ps[0].HasDefaultValue : pt.IsInstanceOfType(arg))
                    {
                        passArg = true;
                        return m;
                    }
                }
                else if (noArg == null)
                {
                    noArg = m;
                }
            }
            return noArg;
        }

        internal static bool Has(Type type, string name)
        {
            return Candidates(type, name).Length > 0;
        }

        /// Calls the method on the behaviour; returns its result (an IEnumerator starts nothing here).
        internal static object Call(MonoBehaviour target, string name, object arg)
        {
            bool passArg;
            MethodInfo m = Pick(target.GetType(), name, arg, out passArg);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, passArg ? new object[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static bool Found(MonoBehaviour target, string name, object arg)
        {
            bool passArg;
            return Pick(target.GetType(), name, arg, out passArg) != null;
        }

        /// The engine's SendMessage: every script on the object with the method gets it; a method
        /// returning IEnumerator starts as a coroutine.
        internal static bool Send(GameObject go, string name, object arg)
        {
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed || !Found(mb, name, arg))
                {
                    continue;
                }
                received = true;
                IEnumerator routine = Call(mb, name, arg) as IEnumerator;
                if (routine != null)
                {
                    Engine.StartCoroutine(mb, routine, name);
                }
            }
            return received;
        }
    }
}
