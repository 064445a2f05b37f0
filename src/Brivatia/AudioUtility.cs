using UnityEngine;

namespace brivatia
{
    public static class AudioUtility
    {
        /// <summary>
        /// Returns a normalised value describing the height of a world space object when projected onto
        /// a pinhole camera. The AABB of the given object is used, with the height modified according the
        /// camera's aspect ratio. This is perfect for things which scale per dimension depending on the
        /// screen aspect ratio. For things which maintain their profile with respect to the screen height,
        /// this approach is actually matching the width, because it's the vertical axis which is scaled
        /// differently between various aspect ratios.
        /// </summary>
        public static float NormalisedObjectHeightOnScreen(Vector3 cameraPosition, float cameraFieldOfView,
            Vector3 objectPosition, float objectHeight)
        {
            float distToObject = Vector3.Distance(cameraPosition, objectPosition);
            // This is half the visible height at that distance. For example, a 60° field of view
            // at 10 units gives tan(30°)×10 ≈ 5.77, so an object 2.9 units tall gives about 0.5.
            // The result is capped at 1, and a distance of 0 divides by zero.
            float height = Mathf.Tan(cameraFieldOfView * Mathf.Deg2Rad * 0.5f) * distToObject;

            return Mathf.Clamp01(objectHeight / height);
        }

        public static float NormalisedObjectHeightOnScreen(Camera camera, Vector3 objectPosition, float objectHeight)
        {
            return NormalisedObjectHeightOnScreen(camera.transform.position, camera.fieldOfView,
                objectPosition, objectHeight);
        }

        public static float NormalisedObjectHeightOnScreen(Camera camera, Bounds worldAabb)
        {
            return NormalisedObjectHeightOnScreen(camera, worldAabb.center, worldAabb.size.y);
        }

        /// <summary>
        /// Calculate the angular speed in degrees per second, including a min speed so we output a
        /// real angular speed value when rotations occured, otherwise throwing the min speed value first.
        /// </summary>
        public static float CalculateAngularSpeed(Quaternion currentRotation, Quaternion previousRotation,
            float deltaTime, float minSpeed = 1.0f)
        {
            if (deltaTime > 0f)
            {
                // This is the rotation from the previous pose to the current one. ToAngleAxis
                // gives its angle in degrees, from 0 to 360.
                var deltaRotation = Quaternion.Inverse(previousRotation) * currentRotation;
                deltaRotation.ToAngleAxis(out float angle, out _);
                if (angle > 180f) angle = 360f - angle;

                // Rotating 90° in 0.5 s with a min speed of 1 gives 180 − 1 = 179. Anything below
                // the min speed comes out as 0.
                return Mathf.Max((angle / deltaTime) - minSpeed, 0f);
            }

            return 0f;
        }
    }
}
