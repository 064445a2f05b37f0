// Temporary placeholders of types owned by other parts; removed at merge.
namespace UnityEngine
{
    public partial class Camera
    {
        public Matrix4x4 projectionMatrix { get { return Matrix4x4.identity; } set { } }
        public Matrix4x4 worldToCameraMatrix { get { return Matrix4x4.identity; } set { } }
    }
}
