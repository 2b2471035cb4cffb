using UnityEngine;

public static class ScreenUtils
{
    /// <summary>
    /// A point given in fractions of the screen (0 to 1, from the bottom left) in pixels: (0.5,
    /// 0.25) on a 1024x768 screen is (512, 192).
    /// </summary>
    public static Vector3 ScreenRelativeToAbsolute(Vector2 relative)
    {
        return new Vector3(relative.x * Screen.width, relative.y * Screen.height, 0f);
    }
}
