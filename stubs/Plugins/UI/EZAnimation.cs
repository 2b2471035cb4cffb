// Stand-in for the UI kit's animations (EZAnimation, FadeTextAlpha, PunchScale): after the delay
// they run over their duration, stepped each frame by the engine, and end in their end state.
using System.Collections.Generic;
using UnityEngine;

public abstract class EZAnimation
{
    public enum ANIM_MODE
    {
        By,
        To,
        FromTo
    }

    public enum EASING_TYPE
    {
        Default,
        Linear,
        QuadraticIn,
        QuadraticOut,
        QuadraticInOut,
        CubicIn,
        CubicOut,
        CubicInOut,
        SinusoidalIn,
        SinusoidalOut,
        SinusoidalInOut
    }

    public delegate float Interpolator(float time, float start, float delta, float duration);

    static readonly List<EZAnimation> s_running = new List<EZAnimation>();
    static bool s_hooked;

    protected float m_delay;
    protected float m_duration;
    protected Interpolator m_interpolator;
    float m_elapsed;
    bool m_started;

    public static float cubicInOut(float time, float start, float delta, float duration)
    {
        return start + delta * Ease(EASING_TYPE.CubicInOut, duration <= 0f ? 1f : time / duration);
    }

    /// The eased share (0..1) of the way done at the share t (0..1) of the time.
    internal static float Ease(EASING_TYPE type, float t)
    {
        t = Mathf.Clamp01(t);
        switch (type)
        {
            case EASING_TYPE.QuadraticIn: return t * t;
            case EASING_TYPE.QuadraticOut: return t * (2f - t);
            case EASING_TYPE.QuadraticInOut: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case EASING_TYPE.CubicIn: return t * t * t;
            case EASING_TYPE.CubicOut: return 1f - (1f - t) * (1f - t) * (1f - t);
            case EASING_TYPE.CubicInOut: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
            case EASING_TYPE.SinusoidalIn: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case EASING_TYPE.SinusoidalOut: return Mathf.Sin(t * Mathf.PI / 2f);
            case EASING_TYPE.SinusoidalInOut: return 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI);
            default: return t;
        }
    }

    protected void Run(float duration, float delay, Interpolator interpolator)
    {
        m_duration = duration;
        m_delay = delay;
        m_interpolator = interpolator;
        if (!s_hooked)
        {
            s_hooked = true;
            Engine.AnimationStep += StepAll;
        }
        s_running.Add(this);
    }

    static void StepAll()
    {
        foreach (EZAnimation anim in s_running.ToArray())
        {
            if (!anim.Step(Time.unscaledDeltaTime))
            {
                s_running.Remove(anim);
            }
        }
    }

    bool Step(float dt)
    {
        if (!TargetAlive())
        {
            return false;
        }
        m_elapsed += dt;
        if (m_elapsed < m_delay)
        {
            return true;
        }
        if (!m_started)
        {
            m_started = true;
            Begin();
        }
        float time = Mathf.Min(m_elapsed - m_delay, m_duration);
        float share = m_duration <= 0f ? 1f : (m_interpolator != null ? m_interpolator(time, 0f, 1f, m_duration) : time / m_duration);
        Apply(time >= m_duration ? 1f : share);
        return time < m_duration;
    }

    protected abstract bool TargetAlive();
    protected abstract void Begin();
    protected abstract void Apply(float share);
}

public class FadeTextAlpha : EZAnimation
{
    SpriteText m_text;
    ANIM_MODE m_mode;
    float m_from, m_to, m_dest;

    public static FadeTextAlpha Do(SpriteText text, ANIM_MODE mode, Color dest, Interpolator interp, float duration, float delay)
    {
        FadeTextAlpha anim = new FadeTextAlpha();
        anim.m_text = text;
        anim.m_mode = mode;
        anim.m_dest = dest.a;
        anim.Run(duration, delay, interp);
        return anim;
    }

    protected override bool TargetAlive()
    {
        return m_text != null;
    }

    protected override void Begin()
    {
        m_from = m_text.Color.a;
        m_to = m_mode == ANIM_MODE.By ? m_from + m_dest : m_dest;
    }

    protected override void Apply(float share)
    {
        Color c = m_text.Color;
        c.a = m_from + (m_to - m_from) * share;
        m_text.SetColor(c);
    }
}

public class PunchScale : EZAnimation
{
    GameObject m_target;
    Vector3 m_magnitude;
    Vector3 m_start;

    /// Swells the scale by the magnitude and back: the object ends at its starting scale.
    public static PunchScale Do(GameObject target, Vector3 magnitude, float duration, float delay)
    {
        PunchScale anim = new PunchScale();
        anim.m_target = target;
        anim.m_magnitude = magnitude;
        anim.Run(duration, delay, null);
        return anim;
    }

    protected override bool TargetAlive()
    {
        return m_target != null;
    }

    protected override void Begin()
    {
        m_start = m_target.transform.localScale;
    }

    protected override void Apply(float share)
    {
        float punch = Mathf.Sin(share * Mathf.PI) * (1f - share);
        m_target.transform.localScale = m_start + m_magnitude * punch;
    }
}
