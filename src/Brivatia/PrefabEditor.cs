using UnityEngine;

namespace brivatia
{
    //a component to allow for debug editing in the level from within prefabs,
    // eg is the object disabled while editing (as it would be when running game).
    public class PrefabEditor : MonoBehaviour
    {

    }
}
