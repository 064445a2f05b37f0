/*
 * Wave cube that turns green when a wave peak reaches it while the conduit holds fewer than ten
 * entries. The first time this happens, it slides a door to a target position over one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class RedChargeTargetWaveCube : RedChargeTarget_Dane
    {
        [SerializeField]
        private Material greenMat;
        [SerializeField]
        private Transform door;
        [SerializeField]
        private Transform newDoorTransform;
        private bool doorIsopen = false;

        public override void ConductAtWavePeak()
        {
            // With ten or more entries in the shared conduit, the cube stays as it is.
            if (RedChargeWaveVisualizer.Conduit.Count < 10)
            {
                GetComponent<Renderer>().material = greenMat;
                if (!doorIsopen)
                {
                    StartCoroutine(OpenDoor());
                    // The flag keeps later peaks from starting another door coroutine.
                    doorIsopen = true;
                }
            }
        }

        private IEnumerator OpenDoor()
        {
            float openTimer = 1;
            float elapsedOpenTime = 0;
            Vector3 originalDoorPos = door.position;
            while (elapsedOpenTime < openTimer)
            {
                door.position = Vector3.Lerp(originalDoorPos, newDoorTransform.position, elapsedOpenTime / openTimer);
                elapsedOpenTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            door.position = newDoorTransform.position;
            // Disabling the component also stops the inherited Update from running on this object.
            this.enabled = false;
        }
    }
}
