using UnityEngine;

/// <summary>
/// Fog for this camera alone: set while the camera renders and put back afterwards.
/// </summary>
public class CameraFogSetting : MonoBehaviour
{
    public bool enableFog;

    bool m_previousFog;

    void OnPreRender()
    {
        m_previousFog = RenderSettings.fog;
        RenderSettings.fog = enableFog;
    }

    void OnPostRender()
    {
        RenderSettings.fog = m_previousFog;
    }
}
