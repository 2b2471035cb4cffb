using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named shaders for the materials under this object (the character's "Ghost" look): a switch puts
/// them all on its shader, and clearing it puts their own shaders back.
/// </summary>
public class ShaderSwitcher : MonoBehaviour
{
    [System.Serializable]
    public class ShaderSwitch
    {
        public string m_name;
        public Shader m_shader;
    }

    [SerializeField]
    ShaderSwitch[] m_switches;

    Dictionary<Material, Shader> m_originalShaders = new Dictionary<Material, Shader>();

    /// <summary>
    /// False when there is no switch of that name.
    /// </summary>
    public bool SetShaderSwitch(string name)
    {
        foreach (ShaderSwitch s in m_switches)
        {
            if (s.m_name == name)
            {
                foreach (Renderer r in GetComponentsInChildren<Renderer>())
                {
                    foreach (Material m in r.materials)
                    {
                        if (!m_originalShaders.ContainsKey(m))
                        {
                            m_originalShaders[m] = m.shader;
                        }
                        m.shader = s.m_shader;
                    }
                }
                return true;
            }
        }
        return false;
    }

    public void ClearShaderSwitch()
    {
        foreach (KeyValuePair<Material, Shader> original in m_originalShaders)
        {
            if (original.Key)
            {
                original.Key.shader = original.Value;
            }
        }
        m_originalShaders.Clear();
    }
}
