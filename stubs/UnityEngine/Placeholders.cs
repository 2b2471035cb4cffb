// Stand-in for engine component types the core refers to; the full stand-ins replace these.
namespace UnityEngine
{
    public class Renderer : Component { }
    public class Animation : Behaviour { }
    public class AudioSource : Behaviour { }
    public class Camera : Behaviour { }
    public class Light : Behaviour { }
    public class ParticleEmitter : Component { }
    public class ParticleSystem : Component { }
    public class GUIText : Behaviour { }
    public class GUITexture : Behaviour { }
}
