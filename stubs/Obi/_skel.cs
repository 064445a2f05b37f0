using UnityEngine;
namespace Obi
{
    public class ObiActor : MonoBehaviour { }
    public class ObiRopeBase : ObiActor { }
    public class ObiRope : ObiRopeBase { }
    public class ObiSolver : MonoBehaviour { }
    public class ObiParticleAttachment : MonoBehaviour { }
    public class ObiParticleGroup : ScriptableObject { }
    public class ObiColliderBase : MonoBehaviour { }
    public class ObiCollider : ObiColliderBase { }
    public class ObiRigidbody : MonoBehaviour { }
    public class ObiCollisionMaterial : ScriptableObject { }
    public class ObiRopeCursor : MonoBehaviour { }
    public class ObiRopeExtrudedRenderer : MonoBehaviour { }
    public class ObiRopeLineRenderer : MonoBehaviour { }
    public class ObiParticleRenderer : MonoBehaviour { }
    public class ObiPathSmoother : MonoBehaviour { }
    public class ObiUpdater : MonoBehaviour { }
    public class ObiFixedUpdater : ObiUpdater { }
    public class ObiLateUpdater : ObiUpdater { }
    public class ObiRopeBlueprint : ScriptableObject { }
    public class ObiRopeSection : ScriptableObject { }
    public class ObiStructuralElement { }
}
