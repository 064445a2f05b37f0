/*
 * While the player stands inside this object's cuboid, copies this volume's up and down positions
 * onto the stalker every frame. When several such volumes share a stalker, the one the player is
 * in sets the values.
 */
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(ShapeCuboid))]
    public class MoveStalkerSurveillance : MonoBehaviour
    {
        [SerializeField] 
        private ShapeCuboid cuboid;
        
        [SerializeField]
        private StalkerFakeSurveillance stalker;
        [Space]
        [ScenePoint]
        public Vector3 upPosition;
        [ScenePoint]
        public Vector3 downPosition;
        
        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (cuboid.IsInside(AppManagerSomerville.Helper_PlayerEntity.transform.position))
                {
                    stalker.upPosition = upPosition;
                    stalker.downPosition = downPosition;
                }
            }
        }

        /// <summary>
        /// Fills the cuboid reference in the editor from the same GameObject, which
        /// RequireComponent guarantees has one.
        /// </summary>
        private void OnValidate()
        {
            if (!cuboid)
            {
                cuboid = GetComponent<ShapeCuboid>();
            }
        }
    }
}
