// Stand-in for the engine's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider,
// PhysicMaterial, Collision, ContactPoint): real shapes for raycasts, and bounds for trigger and
// collision overlaps (a box in the object's space, a sphere; a capsule or mesh counts as its box); a
// material's dynamic friction is the contacts' friction, its other settings only hold their values.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;
        PhysicMaterial m_material;

        public Collider()
        {
            PhysicsWorld.Ensure();
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public PhysicMaterial material
        {
            get
            {
                if (m_material == null && sharedMaterial != null)
                {
                    m_material = (PhysicMaterial)Instantiate(sharedMaterial);
                }
                return m_material != null ? m_material : sharedMaterial;
            }
            set { m_material = value; sharedMaterial = value; }
        }

        /// The rigidbody on this object or the nearest parent that has one.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        /// The world axis-aligned box around the collider.
        public Bounds bounds
        {
            get
            {
                Vector3 c, s;
                float r;
                if (IsSphere(out c, out r))
                {
                    return new Bounds(c, Vector3.one * (r * 2f));
                }
                LocalBox(out c, out s);
                Vector3 pos = transform.position;
                Quaternion rot = transform.rotation;
                Vector3 scale = transform.lossyScale;
                Bounds b = new Bounds();
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = c + Vector3.Scale(s * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                    Vector3 w = pos + rot * Vector3.Scale(scale, corner);
                    if (i == 0)
                    {
                        b = new Bounds(w, Vector3.zero);
                    }
                    else
                    {
                        b.Encapsulate(w);
                    }
                }
                return b;
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            float t;
            Vector3 normal;
            if (!Cast(ray, 0f, out t, out normal) || t > distance)
            {
                return false;
            }
            hitInfo = new RaycastHit(this, ray.GetPoint(t), normal, t);
            return true;
        }

        /// The collider's box in its object's space (center, size); a sphere answers IsSphere instead.
        internal virtual void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.one;
        }

        internal virtual bool IsSphere(out Vector3 worldCenter, out float worldRadius)
        {
            worldCenter = Vector3.zero;
            worldRadius = 0f;
            return false;
        }

        /// Casts a ray (or a sphere of the given radius along it) at the shape: the distance along
        /// the ray to the first touch and the surface normal there. A ray starting inside misses.
        internal bool Cast(Ray ray, float radius, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 c;
            float r;
            if (IsSphere(out c, out r))
            {
                r += radius;
                Vector3 oc = ray.origin - c;
                float b = Vector3.Dot(oc, ray.direction);
                float cc = oc.sqrMagnitude - r * r;
                if (cc <= 0f)
                {
                    return false;
                }
                float disc = b * b - cc;
                if (disc < 0f || b > 0f)
                {
                    return false;
                }
                distance = -b - Mathf.Sqrt(disc);
                normal = (ray.GetPoint(distance) - c).normalized;
                return true;
            }
            Vector3 size;
            LocalBox(out c, out size);
            Vector3 scale = transform.lossyScale;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(scale[i]) < 1e-7f)
                {
                    return false;
                }
            }
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 pos = transform.position;
            Vector3 o = Div(inv * (ray.origin - pos), scale);
            Vector3 d = Div(inv * ray.direction, scale);
            Vector3 half = size * 0.5f;
            for (int i = 0; i < 3; i++)
            {
                half[i] = Mathf.Abs(half[i]) + radius / Mathf.Abs(scale[i]);
            }
            Vector3 lo = c - half;
            Vector3 hi = c + half;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i];
                float t2 = (hi[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    sign = s;
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (axis < 0 || tMin < 0f || tMax < 0f)
            {
                return false;
            }
            Vector3 local = Vector3.zero;
            local[axis] = sign / scale[axis];
            distance = tMin;
            normal = (transform.rotation * local).normalized;
            return true;
        }

        static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            s = size;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool IsSphere(out Vector3 worldCenter, out float worldRadius)
        {
            Vector3 s = transform.lossyScale;
            worldCenter = transform.TransformPoint(center);
            worldRadius = Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// The axis the capsule runs along: 0 X, 1 Y, 2 Z.
        public int direction = 1;

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            s = Vector3.one * (radius * 2f);
            s[Mathf.Clamp(direction, 0, 2)] = Mathf.Max(height, radius * 2f);
        }
    }

    /// A mesh collider counts as a box in its object's space: m_Center and m_Size (a view sets
    /// them to the mesh's extent; the default is the unit cube).
    public class MeshCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        /// <summary>
        /// Only held in this stub, where the shape stays the box either way, while Unity's convex
        /// setting turns the collider into the mesh's convex hull.
        /// </summary>
        public bool convex;
        /// <summary>
        /// Only held in this stub, with no effect on casts or overlaps.
        /// </summary>
        public bool smoothSphereCollisions;

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = m_Center;
            s = m_Size;
        }
    }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
        public float bounciness;

        public PhysicMaterial()
        {
        }

        public PhysicMaterial(string name)
        {
            this.name = name;
        }
    }

    public struct ContactPoint
    {
        Vector3 m_Point;
        Vector3 m_Normal;
        Collider m_ThisCollider;
        Collider m_OtherCollider;

        internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            m_Point = point;
            m_Normal = normal;
            m_ThisCollider = thisCollider;
            m_OtherCollider = otherCollider;
        }

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Collider thisCollider { get { return m_ThisCollider; } }
        public Collider otherCollider { get { return m_OtherCollider; } }
    }

    public class Collision
    {
        Collider m_collider;
        Vector3 m_relativeVelocity;
        ContactPoint[] m_contacts;

        public Collision()
        {
            m_contacts = new ContactPoint[0];
        }

        internal Collision(Collider collider, Vector3 relativeVelocity, params ContactPoint[] contacts)
        {
            m_collider = collider;
            m_relativeVelocity = relativeVelocity;
            m_contacts = contacts ?? new ContactPoint[0];
        }

        public Collider collider { get { return m_collider; } }
        public Rigidbody rigidbody { get { return m_collider == null ? null : m_collider.attachedRigidbody; } }
        public Transform transform { get { return m_collider == null ? null : m_collider.transform; } }
        public GameObject gameObject { get { return m_collider == null ? null : m_collider.gameObject; } }
        public Vector3 relativeVelocity { get { return m_relativeVelocity; } }
        public ContactPoint[] contacts { get { return m_contacts; } }

        /// The push of the contact on this side: along the normal, by the speed they met at.
        public Vector3 impactForceSum { get; internal set; }
    }
}
