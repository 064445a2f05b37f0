// Temporary placeholders of types owned by other parts; removed at merge.
// render: Sprite, Camera.ScreenPointToRay (Texture and Material come from the physics placeholders).
namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public partial class Camera : Behaviour
    {
        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray(pos, Vector3.forward);
        }
    }
}
