/*
 * Holds a scene's environment settings and pushes them into Unity's RenderSettings and into global
 * shader properties. ApplyRenderSettings copies the fields to RenderSettings, then sets the fog
 * and colour globals through ApplyShaderSettings and the light globals through UpdateLighting.
 * Enabling the component sets the shader globals and makes it the static s_active instance.
 * Disabling clears s_active only if it still points here. ExecuteInEditMode makes these hooks run
 * in the editor as well.
 */
using UnityEngine;
using System;
[ExecuteInEditMode]
public class EnvData : MonoBehaviour {

    public static EnvData s_active;
    
 public Material m_cameraSkybox;
    public Color m_ambientColor;
    public float m_flareStrength;
    public bool m_fog;
    public Color m_fogColor;
    public float m_fogDensity;
    public float m_fogEndDistance;
    public FogMode m_fogMode;
    public float m_fogStartDistance;
    public float m_haloStrength;
	
	public Color m_waterColour = new Color(0.24f, 0.72f, 0.8f, 1.0f);
    public Color m_characterColour;

    public void ApplyShaderSettings()
    {
        Shader.SetGlobalColor("_WipeoutAmbient", m_ambientColor);
        Shader.SetGlobalColor("_WaterColour", m_waterColour);

        if (m_fogMode == FogMode.Linear)
        {
            // The pair (a, b) = (-r, end*r) gives a*d + b = (end - d) / (end - start). For
            // example, start 10 and end 30 give r = 0.05 and params (-0.05, 1.5), so d = 20 yields
            // 0.5. Equal start and end make this float division infinite.
            float fogRange = 1.0f / (m_fogEndDistance - m_fogStartDistance);
            Shader.SetGlobalVector("_Wipeout_FogParams", new Vector2(-fogRange, m_fogEndDistance * fogRange));
            Shader.SetGlobalColor("_Wipeout_FogColour", m_fogColor);
        }
        else
        {
            Debug.LogWarning("Fast wipeout shaders only support linear fog right now");
            // With a = 0 and b = 1, the linear factor is 1 at every distance.
            Shader.SetGlobalVector("_Wipeout_FogParams", new Vector2(0.0f, 1.0f));
            Shader.SetGlobalColor("_Wipeout_FogColour", Color.black);
        }
    }

    public static void UpdateLighting()
    {
        Light sceneLight = null;
        foreach (Light light in FindObjectsOfType(typeof(Light)))
        {
            // Only enabled directional lights whose culling mask includes layer 0 count, and any
            // light whose name contains "bak" is skipped.
            if (light.enabled && (light.cullingMask & 1) != 0 && light.type == LightType.Directional)
            {
                if (light.name.Contains("bak")) continue;
                // The first match wins, but a light named "CharacterLight" is replaced by any
                // later match, so another light takes priority when one exists.
                if (sceneLight == null || sceneLight.name == "CharacterLight")
                {
                    sceneLight = light;
                }
            }
        }
        if (sceneLight)
        {
            Debug.Log("Shaders using light:" + sceneLight.name);
            // The forward vector is negated so the global points from the surface toward the
            // light, and the colour is pre-multiplied by intensity.
            Shader.SetGlobalVector("_WipeoutLightDir", -sceneLight.transform.forward);
            Shader.SetGlobalColor("_WipeoutLightCol", (sceneLight.color * sceneLight.intensity));
        }
        else
        {
            Debug.Log("Shaders Using no light");
            Shader.SetGlobalVector("_WipeoutLightDir", Vector3.up);
            Shader.SetGlobalColor("_WipeoutLightCol", Color.black);
        }
    }

    public void ApplyRenderSettings()
    {
        RenderSettings.skybox = m_cameraSkybox;
        RenderSettings.ambientLight = m_ambientColor;
        RenderSettings.flareStrength = m_flareStrength;
        RenderSettings.haloStrength = m_haloStrength;
        RenderSettings.fog = m_fog;
        RenderSettings.fogColor = m_fogColor;
        RenderSettings.fogDensity = m_fogDensity;
        RenderSettings.fogEndDistance = m_fogEndDistance;
        RenderSettings.fogMode = m_fogMode;
        RenderSettings.fogStartDistance = m_fogStartDistance;
        ApplyShaderSettings();
        UpdateLighting();
    }

    void OnEnable()
    {
        ApplyShaderSettings();
        s_active = this; // kind of a hack
    }
    void OnDisable()
    {
        if (s_active == this)
        {
            s_active = null;
        }
    }
    public static void SetCharacterColour(Component root)
    {
        var env = FindObjectOfType(typeof(EnvData)) as EnvData;
        Color colour = new Color(0.5f, 0.5f, 0.5f, 1.0f);
        // If no EnvData is found, or the colour is black (grayscale 0), renderers are left
        // unchanged. Otherwise the colour is forced opaque and written through Renderer.materials,
        // which gives per-renderer instances.
        if (env != null && env.m_characterColour.grayscale > 0.0f)
        {
            colour = env.m_characterColour;
            colour.a = 1.0f;
            foreach (var mr in root.GetComponentsInChildren<Renderer>())
            {
                Material[] materials = mr.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    mr.materials[i].color = colour;
                }
            }
        }
    }
}
