/*
 * Scales the physics, hinge motors, animations and particles under this object by the global time
 * scale so obstacles slow down or speed up together. FixedUpdate rescans the children when
 * ObstaclesChanged has been called, and otherwise only reapplies the scale when it differs from
 * the cached one. The scan records each rigidbody's unscaled mass and each motor's unscaled speed,
 * and UpdateObjects derives the scaled values from those. Objects added through the static
 * Register are left out of hinge motor scaling.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ObstacleTimeManager : MonoBehaviour
{
    public enum Flags
    {
        NoHingeUpdate = (1 << 0)
    }

    struct SlowedRigidbody
    {
        public Rigidbody rigidbody;
        public float defaultMass;
    }

    struct SlowedHinge
    {
        public HingeJoint joint;
        public float defaultSpeed;
    }

    private List<SlowedRigidbody> m_rigidbodies;
    private List<SlowedHinge> m_hinges;
    private List<Animation> m_animations;
    private List<ParticleSystem> m_particles;
    private float m_cachedTimeScale = 1.0f;
    private bool m_obstaclesChanged = true;
    /// <summary>
    /// Shared by every manager instance; the hinge scan checks only whether an object is a key
    /// here, not which flags it carries.
    /// </summary>
    private static Dictionary<GameObject, Flags> s_registeredObjects = new Dictionary<GameObject, Flags>();

    public static float TimeScale { get { return TimeManager.TimeScale; } }

    public static void Register(GameObject go, Flags flags)
    {
        // Dictionary.Add throws if the same object is registered twice without an Unregister in
        // between.
        s_registeredObjects.Add(go, flags);
        Debug.Log("Registered : " + go.name);
    }

    public static void Unregister(GameObject go)
    {
        s_registeredObjects.Remove(go);
    }

    public void ObstaclesChanged()
    {
        m_obstaclesChanged = true;
    }

    void FixedUpdate()
    {
        float timeScale = TimeManager.TimeScale;

        // A rescan takes priority and already applies the current scale, so the cheaper update is
        // not needed in the same step.
        if (m_obstaclesChanged)
        {
            m_obstaclesChanged = false;
            m_cachedTimeScale = timeScale;
            RefreshObstacles(timeScale);
        }
        else if (m_cachedTimeScale != timeScale)
        {
            m_cachedTimeScale = timeScale;
            UpdateObjects(timeScale);
        }
    }

    void RefreshObstacles(float timeScale)
    {
        GameObject obstacles = gameObject;
        // Climbs from the EnvData object to its topmost ancestor, so that whole hierarchy is
        // searched for animations and particles.
        Transform envRoot = (FindObjectOfType(typeof(EnvData)) as EnvData).transform;

        while (envRoot.parent != null)
            envRoot = envRoot.parent;

        GameObject env = envRoot.gameObject;

        Rigidbody[] rigidbodies = obstacles.GetComponentsInChildren<Rigidbody>();
        List<SlowedRigidbody> oldRigidbodies = m_rigidbodies;
        m_rigidbodies = new List<SlowedRigidbody>();

        foreach (Rigidbody r in rigidbodies)
        {
            SlowedRigidbody slowedRigidbody;
            slowedRigidbody.rigidbody = r;
            slowedRigidbody.defaultMass = r.mass;

            // For a body already tracked, its current mass has already been scaled, so the
            // recorded default is kept; otherwise each rescan would compound the scaling.
            if (oldRigidbodies != null)
            {
                foreach (SlowedRigidbody osr in oldRigidbodies)
                {
                    if (osr.rigidbody == slowedRigidbody.rigidbody)
                        slowedRigidbody.defaultMass = osr.defaultMass;
                }
            }

            m_rigidbodies.Add(slowedRigidbody);
        }

        HingeJoint[] hinges = obstacles.GetComponentsInChildren<HingeJoint>();
        List<SlowedHinge> oldHinges = m_hinges;
        m_hinges = new List<SlowedHinge>();

        foreach (HingeJoint h in hinges)
        {
            // Only motor-driven hinges are scaled, and registered objects drive their own motors.
            if (h.useMotor && !s_registeredObjects.ContainsKey(h.gameObject))
            {
                SlowedHinge slowedHinge;
                slowedHinge.joint = h;
                slowedHinge.defaultSpeed = h.motor.targetVelocity;

                if (oldRigidbodies != null)
                {
                    foreach (SlowedHinge osh in oldHinges)
                    {
                        if (osh.joint == slowedHinge.joint)
                            slowedHinge.defaultSpeed = osh.defaultSpeed;
                    }
                }

                m_hinges.Add(slowedHinge);
            }
        }

        m_animations = new List<Animation>();
        m_particles = new List<ParticleSystem>();

        foreach (GameObject go in new GameObject[] { obstacles, env })
        {
            if (go != null)
            {
                foreach (Animation a in go.GetComponentsInChildren<Animation>())
                {
                    // Only animations playing at scan time are collected; one that starts later is
                    // not slowed until the next rescan.
                    if (a.isPlaying)
                        m_animations.Add(a);
                }

                foreach (ParticleSystem p in go.GetComponentsInChildren<ParticleSystem>())
                    m_particles.Add(p);
            }
        }

        UpdateObjects(timeScale);
    }

    void UpdateObjects(float timeScale)
    {
        // Mass grows with the square of the slowdown: at time scale 0.5, massScale is 4, so a 2 kg
        // body becomes 8 kg.
        float massScale = 1.0f / (timeScale * timeScale);

        foreach (SlowedRigidbody r in m_rigidbodies)
            r.rigidbody.mass = r.defaultMass * massScale;

        foreach (SlowedHinge h in m_hinges)
        {
            JointMotor m = h.joint.motor;
            m.targetVelocity = h.defaultSpeed * timeScale;
            h.joint.motor = m;
        }

        foreach (Animation a in m_animations)
        {
            foreach (AnimationState s in a)
                s.speed = timeScale;
        }

        foreach (ParticleSystem ps in m_particles)
            ps.playbackSpeed = timeScale;
    }
}
