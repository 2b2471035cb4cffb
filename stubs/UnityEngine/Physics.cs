// Stand-in for the engine's Physics and RaycastHit (UnityEngine): real raycasts and sphere casts against
// the scene's enabled colliders, and the fixed step (PhysicsWorld) that moves free rigidbodies by their
// velocity and gravity, turns bodies on hinges (gravity, motor, spring, limits), finds overlaps by the
// colliders' bounds and sends OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay/Exit; a free body is
// pushed back out of what it meets (a body on a hinge, driven by it, is not), losing its speed into
// it and, by friction, along it; no rotation solver beyond a fast blow's turn and the hinges.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        Vector3 m_Point;
        Vector3 m_Normal;
        float m_Distance;
        Collider m_Collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider == null ? null : m_Collider.attachedRigidbody; } }
        public Transform transform { get { return m_Collider == null ? null : m_Collider.transform; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static readonly int[] s_ignoredLayers = new int[32];
        static readonly HashSet<long> s_ignoredPairs = new HashSet<long>();

        /// Back to the engine's defaults (Engine.Init).
        internal static void Reset()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            System.Array.Clear(s_ignoredLayers, 0, s_ignoredLayers.Length);
            s_ignoredPairs.Clear();
            PhysicsWorld.Reset();
        }

        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            IgnoreLayerCollision(layer1, layer2, true);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                Debug.LogError("layer numbers must be between 0 and 31");
                return;
            }
            if (ignore)
            {
                s_ignoredLayers[layer1] |= 1 << layer2;
                s_ignoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                s_ignoredLayers[layer1] &= ~(1 << layer2);
                s_ignoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return layer1 >= 0 && layer1 < 32 && layer2 >= 0 && layer2 < 32 && (s_ignoredLayers[layer1] & (1 << layer2)) != 0;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            IgnoreCollision(collider1, collider2, true);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            long key = PairKey(collider1, collider2);
            if (ignore)
            {
                s_ignoredPairs.Add(key);
            }
            else
            {
                s_ignoredPairs.Remove(key);
            }
        }

        internal static long PairKey(Collider a, Collider b)
        {
            int ia = a.GetInstanceID();
            int ib = b.GetInstanceID();
            return ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia;
        }

        internal static bool Ignored(Collider a, Collider b, long key)
        {
            return GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || s_ignoredPairs.Contains(key);
        }

        // ---- Raycasts

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, distance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            return direction.sqrMagnitude > 0f && Cast(new Ray(origin, direction), 0f, distance, layerMask, out hitInfo, null);
        }

        public static bool Raycast(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(ray, out hit, distance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, 0f, distance, layerMask, out hitInfo, null);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> all = new List<RaycastHit>();
            RaycastHit hit;
            Cast(ray, 0f, distance, layerMask, out hit, all);
            return all.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(new Ray(origin, direction), distance, layerMask);
        }

        /// A sphere swept along the ray: each shape is grown by the radius; the hit point is on the shape.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return SphereCast(new Ray(origin, direction), radius, out hitInfo, distance, layerMask);
        }

        public static bool SphereCast(Ray ray, float radius, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return SphereCast(ray, radius, out hit, distance, layerMask);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, Mathf.Max(0f, radius), distance, layerMask, out hitInfo, null);
        }

        /// The nearest hit of the scene's enabled colliders on active objects in the layer mask
        /// (all of them, nearest first, when a list is given).
        static bool Cast(Ray ray, float radius, float maxDistance, int layerMask, out RaycastHit hitInfo, List<RaycastHit> all)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in PhysicsWorld.Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                float t;
                Vector3 normal;
                if (!c.Cast(ray, radius, out t, out normal) || t > maxDistance)
                {
                    continue;
                }
                RaycastHit hit = new RaycastHit(c, ray.GetPoint(t) - normal * radius, normal, t);
                if (all != null)
                {
                    all.Add(hit);
                }
                if (!found || t < hitInfo.distance)
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            if (all != null)
            {
                all.Sort((a, b) => a.distance.CompareTo(b.distance));
            }
            return found;
        }
    }

    /// The fixed step of the physics stand-in, run by Engine.PhysicsStep after FixedUpdate.
    internal static class PhysicsWorld
    {
        sealed class Contact
        {
            public Collider a;
            public Collider b;
            public bool trigger;
            public int seen;
            public bool entered;
            public Collision toA;
            public Collision toB;
        }

        static readonly Dictionary<long, Contact> s_contacts = new Dictionary<long, Contact>();
        static readonly List<long> s_order = new List<long>();

        /// Fixed steps done so far.
        internal static int StepCount { get; private set; }

        static PhysicsWorld()
        {
            Engine.PhysicsStep += Step;
        }

        internal static void Ensure()
        {
        }

        internal static void Reset()
        {
            s_contacts.Clear();
            s_order.Clear();
            StepCount = 0;
        }

        static bool Live(Component c)
        {
            return c != null && c.gameObject != null && !c.gameObject.m_destroyed && c.gameObject.m_active;
        }

        /// The enabled colliders on active scene objects, in scene order (none that is being
        /// destroyed at the end of this frame).
        internal static List<Collider> Colliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.m_active || go.m_leaving)
                {
                    continue;
                }
                foreach (Component c in go.m_components)
                {
                    Collider col = c as Collider;
                    if (col != null && !col.m_destroyed && !col.m_leaving && col.enabled)
                    {
                        list.Add(col);
                    }
                }
            }
            return list;
        }

        static int Depth(Transform t)
        {
            int d = 0;
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                d++;
            }
            return d;
        }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            int step = StepCount;
            List<KeyValuePair<Rigidbody, int>> bodies = new List<KeyValuePair<Rigidbody, int>>();
            List<KeyValuePair<Rigidbody, int>> held = new List<KeyValuePair<Rigidbody, int>>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.m_active)
                {
                    continue;
                }
                foreach (Component c in go.m_components)
                {
                    Rigidbody rb = c as Rigidbody;
                    if (rb == null || rb.m_destroyed)
                    {
                        continue;
                    }
                    if (!rb.Held && !rb.IsSleeping())
                    {
                        bodies.Add(new KeyValuePair<Rigidbody, int>(rb, Depth(go.transform)));
                    }
                    else if (!rb.isKinematic && rb.m_movedStep != step)
                    {
                        held.Add(new KeyValuePair<Rigidbody, int>(rb, Depth(go.transform)));
                    }
                }
            }
            // New world poses are worked out first and set parents first, so a body inside another
            // moving body ends where its own velocity takes it.
            bodies.Sort((x, y) => x.Value.CompareTo(y.Value));
            Vector3[] positions = new Vector3[bodies.Count];
            Quaternion[] rotations = new Quaternion[bodies.Count];
            for (int i = 0; i < bodies.Count; i++)
            {
                bodies[i].Key.Integrate(dt, out positions[i], out rotations[i]);
            }
            for (int i = 0; i < bodies.Count; i++)
            {
                Transform t = bodies[i].Key.transform;
                t.position = positions[i];
                t.rotation = rotations[i];
            }
            // A body on a hinge turns about it; one held by another joint to another body moves
            // with it, at its speed (parents first).
            held.Sort((x, y) => x.Value.CompareTo(y.Value));
            foreach (KeyValuePair<Rigidbody, int> h in held)
            {
                Joint joint = h.Key.GetComponent<Joint>();
                if (joint is HingeJoint)
                {
                    Turn(h.Key, (HingeJoint)joint, dt);
                }
                else if (joint != null && joint.connectedBody != null)
                {
                    h.Key.velocity = joint.connectedBody.velocity;
                    h.Key.angularVelocity = joint.connectedBody.angularVelocity;
                }
            }
            StepCount++;
            Contacts();
        }

        /// One fixed step of a non-kinematic body on a hinge: it turns about the joint's axis through
        /// its anchor (both in the body's space; where they were at the first step is kept, in the
        /// connected body's space or the world's) at its speed about that axis, which gravity, the
        /// motor (useMotor: towards targetVelocity, degrees per second, by at most its force; with
        /// freeSpin it never brakes), the spring (useSpring: a pull towards targetPosition, degrees,
        /// of spring per radian, less damper times the speed) and its angular drag change, and the
        /// limits (useLimits, degrees) stop. Its inertia about the axis is its mass (the stand-in's
        /// inertia about the centre, see AddTorque) plus its mass times the centre's squared
        /// distance from the axis.
        static void Turn(Rigidbody body, HingeJoint hinge, float dt)
        {
            Transform t = body.transform;
            Rigidbody frame = hinge.connectedBody;
            if (!hinge.m_rested)
            {
                hinge.m_rested = true;
                hinge.m_restRotation = Quaternion.Inverse(hinge.FrameRotation) * t.rotation;
                Vector3 anchor = t.TransformPoint(hinge.anchor);
                hinge.m_pivot = frame != null ? frame.transform.InverseTransformPoint(anchor) : anchor;
            }
            Vector3 axis = hinge.FrameRotation * hinge.RestAxis;
            Vector3 pivot = frame != null ? frame.transform.TransformPoint(hinge.m_pivot) : hinge.m_pivot;
            Vector3 frameSpin = frame != null ? frame.angularVelocity : Vector3.zero;
            float speed = Vector3.Dot(body.angularVelocity - frameSpin, axis);
            Vector3 arm = body.worldCenterOfMass - pivot;
            float mass = body.mass > 0f ? body.mass : 1f;
            float inertia = mass * (1f + Vector3.Cross(arm, axis).sqrMagnitude);
            if (body.useGravity)
            {
                speed += Vector3.Dot(Vector3.Cross(arm, Physics.gravity * mass), axis) * dt / inertia;
            }
            if (hinge.useMotor)
            {
                float most = hinge.motor.force * dt / inertia;
                float change = Mathf.Clamp(hinge.motor.targetVelocity * Mathf.Deg2Rad - speed, -most, most);
                if (!hinge.motor.freeSpin || change * hinge.motor.targetVelocity > 0f)
                {
                    speed += change;
                }
            }
            // Unwrapped (the angle turned since the first step), so limits at a half turn hold.
            float angle = hinge.m_turned + Mathf.DeltaAngle(hinge.m_turned, hinge.angle);
            if (hinge.useSpring)
            {
                // Worked out from the step's end (implicitly), so a stiff spring stays steady.
                float pull = hinge.spring.spring * dt / inertia;
                speed = (speed + pull * (hinge.spring.targetPosition - angle) * Mathf.Deg2Rad) / (1f + pull * dt + hinge.spring.damper * dt / inertia);
            }
            speed *= Mathf.Clamp01(1f - body.angularDrag * dt);
            speed = Mathf.Clamp(speed, -body.maxAngularVelocity, body.maxAngularVelocity);
            float next = angle + speed * dt * Mathf.Rad2Deg;
            if (hinge.useLimits && next < hinge.limits.min && speed < 0f)
            {
                next = Mathf.Min(angle, hinge.limits.min);
                speed = 0f;
            }
            else if (hinge.useLimits && next > hinge.limits.max && speed > 0f)
            {
                next = Mathf.Max(angle, hinge.limits.max);
                speed = 0f;
            }
            hinge.m_turned = next;
            t.rotation = hinge.FrameRotation * Quaternion.AngleAxis(next, hinge.RestAxis) * hinge.m_restRotation;
            t.position += pivot - t.TransformPoint(hinge.anchor);
            Vector3 spin = axis * speed;
            body.angularVelocity = frameSpin + spin;
            body.velocity = (frame != null ? frame.GetPointVelocity(body.worldCenterOfMass) : Vector3.zero) + Vector3.Cross(spin, body.worldCenterOfMass - pivot);
        }

        /// The speed into a surface above which a contact is a blow rather than a body lying on it.
        const float BlowSpeed = 1f;

        /// A free body: neither kinematic nor driven by a hinge.
        static bool Dynamic(Rigidbody rb)
        {
            return rb != null && !rb.isKinematic && !(rb.GetComponent<Joint>() is HingeJoint);
        }

        /// Bodies joined by a joint don't collide with each other.
        static bool Joined(Rigidbody a, Rigidbody b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            Joint ja = a.GetComponent<Joint>();
            Joint jb = b.GetComponent<Joint>();
            return (ja != null && ja.connectedBody == b) || (jb != null && jb.connectedBody == a);
        }

        /// Trigger overlaps (one side with a rigidbody), and collisions between solid colliders where
        /// one side is a free rigidbody, found by their bounds; each pair's messages go out
        /// after all pairs are found.
        static void Contacts()
        {
            List<Collider> colliders = Colliders();
            int n = colliders.Count;
            Bounds[] bounds = new Bounds[n];
            Rigidbody[] bodies = new Rigidbody[n];
            bool[] free = new bool[n];
            for (int i = 0; i < n; i++)
            {
                bounds[i] = colliders[i].bounds;
                bodies[i] = colliders[i].attachedRigidbody;
                free[i] = Dynamic(bodies[i]);
            }
            int step = StepCount;
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (bodies[i] == bodies[j] || (!trigger && (!(free[i] || free[j]) || Joined(bodies[i], bodies[j]))))
                    {
                        continue;
                    }
                    if (!bounds[i].Intersects(bounds[j]))
                    {
                        continue;
                    }
                    long key = Physics.PairKey(a, b);
                    if (Physics.Ignored(a, b, key))
                    {
                        continue;
                    }
                    Contact contact;
                    if (!s_contacts.TryGetValue(key, out contact))
                    {
                        contact = new Contact { a = a, b = b, trigger = trigger };
                        s_contacts[key] = contact;
                        s_order.Add(key);
                    }
                    contact.seen = step;
                    if (!trigger)
                    {
                        Touch(contact, bodies[i], bodies[j]);
                    }
                }
            }
            foreach (long key in s_order.ToArray())
            {
                Contact c = s_contacts[key];
                string kind = c.trigger ? "OnTrigger" : "OnCollision";
                if (c.seen == step && !c.entered)
                {
                    c.entered = true;
                    Send(c, kind + "Enter");
                }
                else if (c.seen == step)
                {
                    Send(c, kind + "Stay");
                }
                else
                {
                    s_contacts.Remove(key);
                    s_order.Remove(key);
                    Send(c, kind + "Exit");
                }
            }
        }

        /// The contact of two solid colliders: a point in the middle of their overlap and the normal
        /// of its least-penetration axis (from b towards a), what each side is told (the other's
        /// collider, its speed relative to it, the push it took), and, where one side is a free
        /// body and the other is not, that body pushed back out, losing its speed
        /// into the other and, by the colliders' friction, some of its speed along it.
        static void Touch(Contact c, Rigidbody ra, Rigidbody rb)
        {
            Bounds ba = c.a.bounds;
            Bounds bb = c.b.bounds;
            Vector3 lo = Vector3.Max(ba.min, bb.min);
            Vector3 hi = Vector3.Min(ba.max, bb.max);
            Vector3 depth = hi - lo;
            int axis = depth.x <= depth.y && depth.x <= depth.z ? 0 : depth.y <= depth.z ? 1 : 2;
            Vector3 normal = Vector3.zero;
            normal[axis] = ba.center[axis] >= bb.center[axis] ? 1f : -1f;
            Vector3 point = (lo + hi) * 0.5f;
            Vector3 va = ra != null ? ra.GetPointVelocity(point) : Vector3.zero;
            Vector3 vb = rb != null ? rb.GetPointVelocity(point) : Vector3.zero;
            float closing = Mathf.Max(0f, Vector3.Dot(vb - va, normal));
            c.toA = new Collision(c.b, vb - va, new ContactPoint(point, normal, c.a, c.b));
            c.toA.impactForceSum = normal * closing;
            c.toB = new Collision(c.a, va - vb, new ContactPoint(point, -normal, c.b, c.a));
            c.toB.impactForceSum = -normal * closing;
            if (Dynamic(ra) != Dynamic(rb))
            {
                bool aMoves = Dynamic(ra);
                PushOut(aMoves ? ra : rb, aMoves ? normal : -normal, Mathf.Max(0f, depth[axis]), point, aMoves ? vb : va, Friction(c.a, c.b));
            }
        }

        static float Friction(Collider a, Collider b)
        {
            float fa = a.sharedMaterial != null ? a.sharedMaterial.dynamicFriction : 0.6f;
            float fb = b.sharedMaterial != null ? b.sharedMaterial.dynamicFriction : 0.6f;
            return (fa + fb) * 0.5f;
        }

        /// Moves the body that carries the collider (itself, or the free body that holds it by
        /// joints) out along the normal by the depth, and takes its speed into the surface away.
        static void PushOut(Rigidbody body, Vector3 normal, float depth, Vector3 point, Vector3 surfaceVelocity, float friction)
        {
            Rigidbody mover = body;
            Transform t = body.transform;
            while (mover != null && !mover.isKinematic && mover.Held)
            {
                t = t.parent;
                Rigidbody up = t == null ? null : t.GetComponent<Rigidbody>();
                if (t == null || up != null)
                {
                    mover = up;
                }
            }
            if (mover == null || mover.isKinematic)
            {
                return;
            }
            mover.transform.position += normal * depth;
            Vector3 slip = mover.GetPointVelocity(point) - surfaceVelocity;
            float into = Vector3.Dot(slip, normal);
            if (into >= 0f)
            {
                return;
            }
            Vector3 along = slip - normal * into;
            float speed = along.magnitude;
            float slowed = speed > 1e-6f ? Mathf.Min(1f, friction * -into / speed) : 0f;
            Vector3 change = -normal * into - along * slowed;
            if (-into > BlowSpeed)
            {
                // A body coming in fast takes a blow: an impulse at the contact point, the body's
                // inertia taken as its mass about every axis (as AddForceAtPosition takes it), so
                // an off-centre blow turns the body.
                Vector3 arm = point - mover.worldCenterOfMass;
                change /= 1f + arm.sqrMagnitude;
                mover.angularVelocity += Vector3.Cross(arm, change);
            }
            else
            {
                // Lying on it, the body's turning slows as much as its sliding.
                mover.angularVelocity *= 1f - slowed;
            }
            mover.velocity += change;
        }

        /// To both colliders' objects, and to the rigidbody's object when a collider sits below it.
        static void Send(Contact c, string message)
        {
            SendTo(c.a, c.trigger ? (object)c.b : c.toA, message);
            SendTo(c.b, c.trigger ? (object)c.a : c.toB, message);
        }

        static void SendTo(Collider self, object other, string message)
        {
            if (!Live(self) || self.m_destroyed)
            {
                return;
            }
            Messages.Send(self.gameObject, message, other);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject && Live(rb))
            {
                Messages.Send(rb.gameObject, message, other);
            }
        }
    }
}
