// Stand-in for engine component types the core refers to; the full stand-ins replace these.
namespace UnityEngine
{
    public class Rigidbody : Component { }
    public class Collider : Component { }
    public class Joint : Component { }
    public class HingeJoint : Joint { }
    public class GUITexture : Behaviour { }
}
