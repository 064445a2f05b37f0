/*
 * Turns how far a camera has been pushed along an axis into a 0–1 light amount for one side at a
 * time. Start stores the resting position. Each Update measures the offset along
 * cameraMovementAxis.forward, sends the forward side's value to leftLightMultiplier and the
 * backward side's to rightLightMultiplier, and enables only the matching LightReceiver. Other
 * scripts read the result through the two getters.
 */
using UnityEngine;

namespace brivatia {
    public class FestivalPushableCameraPrototype : MonoBehaviour {
        public Transform screenCamera;
        public Transform cameraMovementAxis;
        public float cameraDistanceForMinLight;
        public float cameraDistanceForMaxLight;

        public LightReceiver sedimentOnLeftSide;
        public LightReceiver sedimentOnRightSide;

        private Vector3 initialCameraPosition;

        private float leftLightMultiplier;
        private float rightLightMultiplier;

        private void Start() {
            initialCameraPosition = screenCamera.position;
        }

        // Update is called once per frame
        void Update() {
            Vector3 deltaPos = screenCamera.position - initialCameraPosition;

            float distance = Vector3.Project(deltaPos, cameraMovementAxis.forward).magnitude;

            // The sign of the offset along the axis picks the side; an exact zero, at the resting
            // position, falls to the right-hand branch.
            if(Vector3.Dot(deltaPos, cameraMovementAxis.forward) > 0) {
                // Maps distance linearly between the two thresholds: with min 1 and max 3, a
                // distance of 2 gives (2-1)/(3-1) = 0.5, anything under 1 clamps to 0 and anything
                // over 3 clamps to 1.
                leftLightMultiplier = Mathf.Clamp01((distance - cameraDistanceForMinLight) / (cameraDistanceForMaxLight - cameraDistanceForMinLight));
                rightLightMultiplier = 0;

                sedimentOnLeftSide.enabled = true;
                sedimentOnRightSide.enabled = false;
            }
            else {
                rightLightMultiplier = Mathf.Clamp01((distance - cameraDistanceForMinLight) / (cameraDistanceForMaxLight - cameraDistanceForMinLight));
                leftLightMultiplier = 0;

                sedimentOnLeftSide.enabled = false;
                sedimentOnRightSide.enabled = true;
            }
        }

        private void OnDrawGizmos() {
            // Red spheres mark the min-light distance on both sides of the start and green ones
            // the max-light distance, joined by white lines.
            Vector3 maxPosRight = initialCameraPosition + cameraMovementAxis.forward * cameraDistanceForMinLight;
            Vector3 minPosRight = initialCameraPosition + cameraMovementAxis.forward * cameraDistanceForMaxLight;

            Vector3 minPosLeft = initialCameraPosition - cameraMovementAxis.forward * cameraDistanceForMinLight;
            Vector3 maxPosLeft = initialCameraPosition - cameraMovementAxis.forward * cameraDistanceForMaxLight;

            Gizmos.color = Color.red;

            Gizmos.DrawSphere(minPosLeft, 0.3f); Gizmos.DrawSphere(maxPosRight, 0.3f);

            Gizmos.color = Color.green;

            Gizmos.DrawSphere(maxPosLeft, 0.3f); Gizmos.DrawSphere(minPosRight, 0.3f);

            Gizmos.color = Color.white;

            Gizmos.DrawLine(minPosLeft, maxPosLeft);
            Gizmos.DrawLine(maxPosRight, minPosRight);
        }

        private void OnValidate() {
            if(!Application.isPlaying) {
                // Keeps the gizmo anchor on the camera while editing outside play mode.
                initialCameraPosition = screenCamera.position;
            }
        }

        public float GetLeftLightMultiplier() { return leftLightMultiplier; }
        public float GetRightLightMultiplier() { return rightLightMultiplier; }
    }
}
