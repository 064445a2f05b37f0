/*
 * Carries the player on a moving platform while they stand in a zone. Each frame inside, the
 * object slides toward a fixed end point, and the player is parented to it with physics off. On
 * leaving, the player's old parent and physics are restored and the object snaps back to its
 * start. An empty zone field falls back to a ZoneBase on the same GameObject.
 */
using UnityEngine;

namespace brivatia {
    public class AutoMoveZone : MonoBehaviour
    {
        [SerializeField] ZoneBase zone = default;
        [SerializeField, ScenePoint(Space.Self, false)] Vector3 _destination = Vector3.forward;
        [SerializeField] float speed = 1f;

        Transform johnsDad;
        Transform t;
        Vector3 startPosition;
        Vector3 endPosition;
        
        bool isInside;

        void Start()
        {
            t = transform;
            startPosition = t.position;
            // _destination is local to the starting pose, so the end point is fixed in world space
            // here; moving the object later does not move the target.
            endPosition = t.TransformPoint(_destination);
        }
        
        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }

            var johnTransform = AppManagerSomerville.Helper_PlayerEntity.transform;

            if (zone.IsInside(johnTransform.position))
            {
                t.position = Vector3.MoveTowards(t.position, endPosition, speed * Time.deltaTime);

                if (!isInside)
                {
                    johnsDad = johnTransform.parent;
                    johnTransform.SetParent(t);
                    AppManagerSomerville.Helper_PlayerEntity.SetPhysicsWanted(false);
                    isInside = true;
                }
            }
            else
            {
                if (isInside)
                {
                    johnTransform.SetParent(johnsDad);
                    t.position = startPosition;
                    AppManagerSomerville.Helper_PlayerEntity.SetPhysicsWanted(true);
                    isInside = false;
                }
            }
        }

        void OnValidate()
        {
            if (!zone)
            {
                zone = GetComponent<ZoneBase>();
            }

        }
    }
}
