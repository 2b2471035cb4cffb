// Stand-in for the engine's Rigidbody (Rigidbody, ForceMode, RigidbodyConstraints, RigidbodyInterpolation):
// forces change the velocity and each fixed step moves a dynamic body by its velocity and gravity
// (PhysicsWorld); a body with a joint is held by it: on a hinge it turns about it (by gravity, the
// hinge's motor and spring, its mass and angular drag), with another joint it moves at the speed of
// the body it is joined to; collisions push a free body back (PhysicsWorld). The other settings only
// hold their values.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public bool detectCollisions = true;
        public float maxAngularVelocity = 7f;
        public Vector3 centerOfMass;

        Vector3 m_velocity;
        Vector3 m_angularVelocity;
        bool m_sleeping;
        internal int m_movedStep = -1;
        internal int m_rotatedStep = -1;
        Vector3 m_movePosition;
        Vector3 m_moveVelocity;

        public Rigidbody()
        {
            PhysicsWorld.Ensure();
        }

        /// Kinematic, or held by a joint on its object: forces and gravity don't move it freely (a
        /// hinge turns it, see PhysicsWorld).
        internal bool Held
        {
            get { return isKinematic || GetComponent<Joint>() != null; }
        }

        public Vector3 velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; m_sleeping = false; }
        }

        public Vector3 angularVelocity
        {
            get { return m_angularVelocity; }
            set { m_angularVelocity = value; m_sleeping = false; }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public Vector3 worldCenterOfMass
        {
            get { return transform.TransformPoint(centerOfMass); }
        }

        public bool IsSleeping()
        {
            return m_sleeping;
        }

        public void Sleep()
        {
            m_sleeping = true;
            m_velocity = Vector3.zero;
            m_angularVelocity = Vector3.zero;
        }

        public void WakeUp()
        {
            m_sleeping = false;
        }

        /// Sets the pose at once; a body moved this way is not also moved by its velocity in this
        /// step. A kinematic body remembers the speed of its moves for GetPointVelocity.
        public void MovePosition(Vector3 position)
        {
            int step = PhysicsWorld.StepCount;
            m_moveVelocity = m_movedStep >= step - 1 && m_movedStep >= 0 && Time.fixedDeltaTime > 0f ? (position - m_movePosition) / Time.fixedDeltaTime : Vector3.zero;
            m_movePosition = position;
            m_movedStep = step;
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            m_rotatedStep = PhysicsWorld.StepCount;
            transform.rotation = rot;
        }

        static Vector3 Change(Vector3 force, float mass, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: return force * (dt / m);
                case ForceMode.Acceleration: return force * dt;
                case ForceMode.Impulse: return force / m;
                default: return force;
            }
        }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!Held)
            {
                velocity = m_velocity + Change(force, mass, mode);
            }
        }

        public void AddForce(float x, float y, float z)
        {
            AddForce(new Vector3(x, y, z), ForceMode.Force);
        }

        public void AddRelativeForce(Vector3 force)
        {
            AddForce(transform.TransformDirection(force), ForceMode.Force);
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode)
        {
            AddForce(transform.TransformDirection(force), mode);
        }

        /// The body's inertia is taken as its mass about every axis.
        public void AddTorque(Vector3 torque)
        {
            AddTorque(torque, ForceMode.Force);
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (!Held)
            {
                angularVelocity = m_angularVelocity + Change(torque, mass, mode);
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            AddForceAtPosition(force, position, ForceMode.Force);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 centre = worldCenterOfMass;
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 dir = centre - from;
            float dist = (centre - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius)
            {
                return;
            }
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce(dir.normalized * (explosionForce * scale), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            Vector3 linear = m_velocity;
            if (isKinematic)
            {
                linear = m_movedStep >= PhysicsWorld.StepCount - 1 && m_movedStep >= 0 ? m_moveVelocity : Vector3.zero;
            }
            return linear + Vector3.Cross(m_angularVelocity, worldPoint - worldCenterOfMass);
        }

        public Vector3 GetRelativePointVelocity(Vector3 relativePoint)
        {
            return GetPointVelocity(transform.TransformPoint(relativePoint));
        }

        /// One fixed step for a free, awake body: gravity, drag and the frozen axes change the
        /// velocity; returns the pose it moves to (the caller sets it, parents first).
        internal void Integrate(float dt, out Vector3 newPosition, out Quaternion newRotation)
        {
            Vector3 pos = transform.position;
            Quaternion rot = transform.rotation;
            newPosition = pos;
            newRotation = rot;
            int step = PhysicsWorld.StepCount;
            Vector3 v = m_velocity;
            if (useGravity)
            {
                v += Physics.gravity * dt;
            }
            v *= Mathf.Clamp01(1f - drag * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            Vector3 w = m_angularVelocity * Mathf.Clamp01(1f - angularDrag * dt);
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            if (maxAngularVelocity >= 0f && w.magnitude > maxAngularVelocity)
            {
                w = w.normalized * maxAngularVelocity;
            }
            m_velocity = v;
            m_angularVelocity = w;
            if (m_movedStep != step)
            {
                newPosition = pos + v * dt;
            }
            float speed = w.magnitude;
            if (m_rotatedStep != step && speed > 1e-6f)
            {
                Vector3 pivot = worldCenterOfMass;
                Quaternion turn = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed);
                newRotation = turn * rot;
                newPosition += (pivot - pos) - turn * (pivot - pos);
            }
        }
    }
}
