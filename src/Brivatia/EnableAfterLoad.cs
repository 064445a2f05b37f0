/*
 * Waits until the stream manager is no longer busy, then on one frame activates every listed
 * GameObject and makes every listed Rigidbody non-kinematic. After that it disables itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EnableAfterLoad : MonoBehaviour
    {
        [Header("Add GameObjects here that can be enabled after load")]
        public List<GameObject> objectsToEnableAfterLoad;
        [Header("Add RigidBodies here that are set to IsKinematic now but can be enabled after load")]
        public List<Rigidbody> rigidBodiesToEnableAfterLoad;

        void Update()
        {
            // Polled every frame, and nothing changes while streaming is still in progress.
            if (AppManagerSomerville.singleton.streamManager.IsBusy())
                return;

            for (int idx = 0; idx < objectsToEnableAfterLoad.Count; idx++)
            {
                objectsToEnableAfterLoad[idx].EnsureActive(true);
            }

            for (int idx = 0; idx < rigidBodiesToEnableAfterLoad.Count; idx++)
            {
                // Destroyed or unassigned Rigidbody entries are skipped.
                if (rigidBodiesToEnableAfterLoad[idx])
                {
                    rigidBodiesToEnableAfterLoad[idx].isKinematic = false;
                }
            }
            // Turning the component off stops further Update calls, so the lists are processed
            // once unless it is re-enabled.
            this.enabled = false;
        }
    }
}
