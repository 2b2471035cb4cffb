using UnityEngine;

/// <summary>
/// The game's front to the social networks.
/// </summary>
public class Social : MonoBehaviour
{
    /// <summary>
    /// Makes sure the social plugin's manager object, which receives the plugin's results, exists
    /// and outlives scene loads.
    /// </summary>
    public static void EnsureFacebookManager()
    {
        if (FindObjectOfType(typeof(FacebookManager)) == null)
        {
            GameObject manager = new GameObject("FacebookManager");
            manager.AddComponent<FacebookManager>();
            DontDestroyOnLoad(manager);
        }
    }
}
