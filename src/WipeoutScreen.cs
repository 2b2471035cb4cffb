using UnityEngine;

/// <summary>
/// A wipeout screen. The stage builds each one once and shows it again for every wipeout, so it
/// plays its animation from the start each time.
/// </summary>
public class WipeoutScreen : MonoBehaviour
{
    public void Restart()
    {
        animation.Stop();
        animation.Play();
    }
}
