/*
 * Lilypad charge target that, on each conduction, turns off physics and collisions on a group of
 * rigidbodies, eases them back toward their starting poses and switches on extra objects.
 * CheckIfNeighborIsConducting restores physics and switches those objects off again when the
 * target is not conducting.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class RedChargeTargetLilypad : RedChargeTarget_Dane
    {
        [SerializeField]
        private List<Rigidbody> myRigidbodies;
        [SerializeField]
        private float lerpSpeed = 5;
        [SerializeField]
        private GameObject[] stuffToActivateWhenCharged;

        /// <summary>
        /// Filled in list order during Start, so index i matches myRigidbodies[i]. The rigidbody
        /// list must keep that order and length after Start.
        /// </summary>
        private List<Vector3> originalPositions = new List<Vector3>();
        private List<Quaternion> originalEulers = new List<Quaternion>();

        private void Start()
        {
            foreach (Rigidbody rb in myRigidbodies)
            {
                originalPositions.Add(rb.transform.position);
                originalEulers.Add(rb.transform.rotation);
            }
        }

        public override void ConductRedPower()
        {
            base.ConductRedPower();
            // Every rigidbody in the list is steadied.
            for (int i = 0; i < myRigidbodies.Count; ++i)
            {
                myRigidbodies[i].GetComponent<Collider>().enabled = false;
                myRigidbodies[i].isKinematic = true;
                // Each call closes a lerpSpeed times deltaTime fraction of the remaining gap,
                // about 8 percent at speed 5 and 60 fps, so repeated calls ease the body into
                // place.
                myRigidbodies[i].transform.position = Vector3.Lerp(myRigidbodies[i].transform.position, originalPositions[i], lerpSpeed * Time.deltaTime);
                myRigidbodies[i].transform.rotation = Quaternion.Lerp(myRigidbodies[i].transform.rotation, originalEulers[i], lerpSpeed * Time.deltaTime);
            }
            foreach(GameObject go in stuffToActivateWhenCharged)
            {
                go.SetActive(true);
            }
        }

        /// <summary>
        /// Brings back colliders and gravity-driven motion and switches the extra objects off, but
        /// only while Conducting is false.
        /// </summary>
        private void CheckIfNeighborIsConducting()
        {
            if (!Conducting)
            {
                foreach (Rigidbody rb in myRigidbodies)
                {
                    rb.GetComponent<Collider>().enabled = true;
                    rb.isKinematic = false;
                    foreach (GameObject go in stuffToActivateWhenCharged)
                    {
                        go.SetActive(false);
                    }
                }
            }
        }
    }
}
