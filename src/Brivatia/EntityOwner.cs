using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Only holds a reference to the owner; nothing here acts on it.
    /// </summary>
    [AddComponentMenu( "brivatia/Entity/EntityOwner" )]
    public class EntityOwner : MonoBehaviour
    {
        // One way parent link, when a parent is destroyed so is the child but hey
        public EntityBase owner;   
    }
}
