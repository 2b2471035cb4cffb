using UnityEngine;

/// <summary>
/// The camera's scripted moves. The outro move plays in the camera's parent space, which the
/// stage places at the end-race camera pose first.
/// </summary>
public class CameraAnimation : MonoBehaviour
{
    [SerializeField]
    AnimationClip m_outroAnim;

    public void PlayOutroAnim()
    {
        animation.Play(m_outroAnim.name);
    }
}
