using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Animation Events. Can be activated on a first person body event or 3p depending on animator type
    /// </summary>
    [CreateAssetMenu(menuName = "_Somerville/CustomAnimationEvent")]
    public class CustomAnimationEvent : ScriptableObject
    {
    }
}
