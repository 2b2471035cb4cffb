using UnityEngine;

/// <summary>
/// Brings the achievement toast on and off screen with its two clips.
/// </summary>
public class ToastAnimator : MonoBehaviour
{
    public AnimationClip m_showAnim;
    public AnimationClip m_hideAnim;

    /// <summary>
    /// Returns the clip's length, the time until the toast is fully shown.
    /// </summary>
    public float Show()
    {
        return Play(m_showAnim, 0f);
    }

    public float Hide()
    {
        return Play(m_hideAnim, 0f);
    }

    /// <summary>
    /// Puts the toast where its hide clip ends, at once.
    /// </summary>
    public void HideImmediate()
    {
        Play(m_hideAnim, m_hideAnim.length);
    }

    private float Play(AnimationClip clip, float time)
    {
        animation.Play(clip.name);
        animation[clip.name].time = time;
        return clip.length - time;
    }
}
