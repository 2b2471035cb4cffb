using UnityEngine;

public static class Web
{
    /// <summary>
    /// Opens the page in the device's browser, which brings its own controls.
    /// </summary>
    public static void ShowWebPage(string url, bool showControls)
    {
        Application.OpenURL(url);
    }
}
