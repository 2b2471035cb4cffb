using UnityEngine;

public static class Anim
{
    /// <summary>
    /// Plays the object's own clip backwards from its end, the way it came in; returns how long
    /// that takes.
    /// </summary>
    public static float Reverse(GameObject go)
    {
        Animation animation = go.animation;
        AnimationState state = animation[animation.clip.name];
        animation.Play();
        state.time = animation.clip.length;
        state.speed = -Mathf.Abs(state.speed);
        return animation.clip.length / Mathf.Abs(state.speed);
    }
}
