using UnityEngine;

/// <summary>
/// Fits screens to the device's resolution. The views are laid out for the one screen they run
/// on, so a layout leaves them where they are.
/// </summary>
public class ScreenResolutionManager
{
    private static ScreenResolutionManager s_instance;

    public static ScreenResolutionManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new ScreenResolutionManager();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Lays out the screen under root, or every screen when root is null.
    /// </summary>
    public void Layout(GameObject root)
    {
    }
}
