// Temporary placeholders of types owned by other parts; removed at merge.

namespace UnityEngine
{
    // render
    public partial class Camera : Behaviour
    {
        public float aspect { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
    }
}
