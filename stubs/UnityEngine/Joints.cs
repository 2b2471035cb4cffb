// Stand-in for the engine's joints (Joint, HingeJoint, ConfigurableJoint, JointDrive, JointDriveMode,
// JointMotor, JointSpring, JointLimits, SoftJointLimit, ConfigurableJointMotion, RotationDriveMode,
// JointProjectionMode): a HingeJoint turns its body about its axis, by its motor, spring and limits
// (PhysicsWorld's fixed step); the other joints only hold their values: a body with one stays put, or
// moves with the body it is joined to (see Rigidbody and PhysicsWorld).
namespace UnityEngine
{
    public enum JointDriveMode
    {
        None = 0,
        Position = 1,
        Velocity = 2,
        PositionAndVelocity = 3
    }

    public enum ConfigurableJointMotion
    {
        Locked = 0,
        Limited = 1,
        Free = 2
    }

    public enum RotationDriveMode
    {
        XYAndZ = 0,
        Slerp = 1
    }

    public enum JointProjectionMode
    {
        None = 0,
        PositionAndRotation = 1,
        PositionOnly = 2
    }

    public struct JointDrive
    {
        public JointDriveMode mode;
        public float positionSpring;
        public float positionDamper;
        public float maximumForce;
    }

    public struct JointMotor
    {
        public float targetVelocity;
        public float force;
        public bool freeSpin;
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public struct JointLimits
    {
        public float min;
        public float max;
        public float minBounce;
        public float maxBounce;
    }

    public struct SoftJointLimit
    {
        public float limit;
        public float spring;
        public float damper;
        public float bounciness;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 axis = Vector3.right;
        public float breakForce = Mathf.Infinity;
        public float breakTorque = Mathf.Infinity;
    }

    public class HingeJoint : Joint
    {
        public JointMotor motor;
        public bool useMotor;
        public JointSpring spring;
        public bool useSpring;
        public JointLimits limits;
        public bool useLimits;

        // The hinge's rest, taken at its first fixed step (PhysicsWorld): the body's rotation and
        // the anchor's point, in the connected body's space (the world's without one).
        internal bool m_rested;
        internal Quaternion m_restRotation;
        internal Vector3 m_pivot;
        internal float m_turned;

        internal Quaternion FrameRotation
        {
            get { return connectedBody != null ? connectedBody.transform.rotation : Quaternion.identity; }
        }

        /// The axis in the connected body's space (the world's without one).
        internal Vector3 RestAxis
        {
            get { return (m_restRotation * axis).normalized; }
        }

        /// Degrees (-180..180) the body has turned about the axis since its rest.
        public float angle
        {
            get
            {
                if (!m_rested)
                {
                    return 0f;
                }
                Quaternion turn = Quaternion.Inverse(FrameRotation) * transform.rotation * Quaternion.Inverse(m_restRotation);
                Vector3 a = RestAxis;
                return Mathf.DeltaAngle(0f, 2f * Mathf.Atan2(turn.x * a.x + turn.y * a.y + turn.z * a.z, turn.w) * Mathf.Rad2Deg);
            }
        }

        /// Degrees per second about the axis, against the connected body.
        public float velocity
        {
            get
            {
                Vector3 spin = rigidbody.angularVelocity - (connectedBody != null ? connectedBody.angularVelocity : Vector3.zero);
                return Vector3.Dot(spin, FrameRotation * RestAxis) * Mathf.Rad2Deg;
            }
        }
    }

    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis = Vector3.up;
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Free;
        public SoftJointLimit linearLimit;
        public SoftJointLimit lowAngularXLimit;
        public SoftJointLimit highAngularXLimit;
        public SoftJointLimit angularYLimit;
        public SoftJointLimit angularZLimit;
        public Vector3 targetPosition;
        public Vector3 targetVelocity;
        public JointDrive xDrive;
        public JointDrive yDrive;
        public JointDrive zDrive;
        public Quaternion targetRotation = Quaternion.identity;
        public Vector3 targetAngularVelocity;
        public RotationDriveMode rotationDriveMode;
        public JointDrive angularXDrive;
        public JointDrive angularYZDrive;
        public JointDrive slerpDrive;
        public JointProjectionMode projectionMode;
        public float projectionDistance = 0.1f;
        public float projectionAngle = 5f;
        public bool configuredInWorldSpace;
        public bool swapBodies;
    }
}
