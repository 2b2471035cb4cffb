/*
 * Adds footstep events to a character's animation clips and plays a random footstep sound when one
 * fires. At start it finds the nearest Animation on this object or a parent. For each configured
 * entry it swaps that clip for a copy carrying OnFootstep events at the given frames.
 */
using UnityEngine;
using System;

[Serializable]
public class MoveAnimationFootStep {
    public string name;
    public int step1;
    public int step2;
}

public class FootStepController : MonoBehaviour {
    public MoveAnimationFootStep[] m_animationFootStep;
    public AudioClip[] m_footStepSfx;

    private static void AddFootstep(float stepFrame, AnimationClip cloneAnim) {
        AnimationEvent evt = new AnimationEvent();
        // Frames become seconds, so frame 12 at 30 frames per second fires at 0.4 s.
        evt.time = stepFrame / cloneAnim.frameRate;
        evt.functionName = "OnFootstep";
        cloneAnim.AddEvent(evt);
    }

    void Start() {
        Transform anim = transform;
        while (anim && !anim.animation) {
            anim = anim.parent;
        }
        if (anim != null) {
            // add footsteps
            foreach (MoveAnimationFootStep move in m_animationFootStep) {
                AnimationClip originalAnim = anim.animation[move.name].clip;
                AnimationClip cloneAnim = Instantiate(originalAnim) as AnimationClip;
                AddFootstep(move.step1, cloneAnim);
                // Equal step frames add one event, not two.
                if (move.step2 != move.step1) {
                    AddFootstep(move.step2, cloneAnim);
                }
                anim.animation.RemoveClip(move.name);
                anim.animation.AddClip(cloneAnim, move.name);
            }
        }
    }

    void Update() {
    }

    public void PlayFootstep(AudioSource audio) {
        // Integer Range excludes its upper bound, so the index stays within the clip array; the
        // volume scale is 2.
        audio.PlayOneShot(m_footStepSfx[UnityEngine.Random.Range(0, m_footStepSfx.Length)], 2.0f);
    }

}
