/*
 * Shifts the attached Rigidbody's centre of mass by offset once at Start, and marks the world
 * centre of mass with a red cross while selected.
 */
using UnityEngine;

namespace brivatia {
    [RequireComponent(typeof(Rigidbody))]
    public class CentreOfMassOffset : MonoBehaviour {
        public Vector3 offset = new Vector3();

        void Start() {
            GetComponent<Rigidbody>().centerOfMass += offset;
        }

        private void OnDrawGizmosSelected() {
            DebugManager.DrawCross(GetComponent<Rigidbody>().worldCenterOfMass, 0.5f, Color.red);
        }
    }
}
