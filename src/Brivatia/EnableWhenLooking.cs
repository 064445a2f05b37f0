/*
 * Toggles a target object by where the player stands and faces. Between the near and far squared
 * distances, it is active only while the player's forward points at lookAtTransform. Closer than
 * the near distance it is switched on, and beyond the far distance it keeps its last state.
 * Nothing runs until the game and main player are ready.
 */
using System;
using UnityEngine;
using brivatia;
using static EventManager;

namespace brivatia
{
    public class EnableWhenLooking : MonoBehaviour
    {
        [SerializeField] private GameObject objectToEnable;
        [SerializeField] private Transform lookAtTransform;

        /// <summary>
        /// Threshold on the dot product of the player's forward and the direction to the target;
        /// 0.9 is a cone of roughly 26 degrees.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float lookAtDot = 0.9f;
        /// <summary>
        /// Compared with a squared distance, so 4 means 2 units and the far value 15 means about
        /// 3.87 units.
        /// </summary>
        [SerializeField] private float ignoreSqrProximity = 4f;
        [SerializeField] private float ignoreSqrTooFar = 15f;

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                var playerPosition = AppManagerSomerville.Helper_PlayerEntity.transform.position;
                var lookAtVec = lookAtTransform.position - playerPosition;
                var sqrDist = lookAtVec.sqrMagnitude;
                if (sqrDist > ignoreSqrProximity && sqrDist < ignoreSqrTooFar)
                {
                    var dir = AppManagerSomerville.Helper_PlayerEntity.transform.forward;
                    var lookAtDir = lookAtVec.normalized;
                    // Uses the player's body forward, not the camera's.
                    bool isLookingAtObject = Vector3.Dot(dir, lookAtDir) > lookAtDot;
                    if (isLookingAtObject && !objectToEnable.activeSelf)
                    {
                        objectToEnable.SetActive(true);
                    }
                    else if (!isLookingAtObject && objectToEnable.activeSelf)
                    {
                        objectToEnable.SetActive(false);
                    }
                }
                else if (sqrDist < ignoreSqrProximity && !objectToEnable.activeSelf)
                {
                    objectToEnable.SetActive(true);
                }
            }
        }
    }
}
