// Part of the plugin stand-ins, not a plugin type: a hidden object that delivers the services'
// answers on a later frame, as the plugins' native side does (store, leaderboard, social).
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginAnswers : MonoBehaviour
{
    static PluginAnswers s_instance;
    readonly List<KeyValuePair<int, Action>> m_queue = new List<KeyValuePair<int, Action>>();

    /// Runs the answer in the first Update of a later frame.
    public static void Later(Action answer)
    {
        if (!s_instance)
        {
            GameObject go = new GameObject("PluginAnswers");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            s_instance = go.AddComponent<PluginAnswers>();
        }
        s_instance.m_queue.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
    }

    void Update()
    {
        List<KeyValuePair<int, Action>> due = m_queue.FindAll(a => a.Key < Time.frameCount);
        m_queue.RemoveAll(a => a.Key < Time.frameCount);
        foreach (KeyValuePair<int, Action> a in due)
        {
            try
            {
                a.Value();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
