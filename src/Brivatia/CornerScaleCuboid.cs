/*
 * Fits the target to the axis-aligned box around a set of points each frame, moving it to their
 * average position and using the box's size as its scale. The masks blend each axis between this
 * object's own value (0) and the fitted one (1).
 */
using UnityEngine;

namespace brivatia {
    public class CornerScaleCuboid : MonoBehaviour
    {
        [SerializeField] Transform target = default;
        [SerializeField] Transform[] points = default;
        
        [SerializeField] Vector3 positionMask = Vector3.one;
        [SerializeField] Vector3 scaleMask = Vector3.one;

        void Update()
        {
            Vector3 center = Vector3.zero;
            Vector3 bMin = Vector3.one * Mathf.Infinity;
            Vector3 bMax = Vector3.one * Mathf.NegativeInfinity;
            
            foreach (var point in points)
            {
                center += point.position;
                
                if(point.position.x < bMin.x) {bMin.x = point.position.x;}
                if(point.position.y < bMin.y) {bMin.y = point.position.y;}
                if(point.position.z < bMin.z) {bMin.z = point.position.z;}
                
                if(point.position.x > bMax.x) {bMax.x = point.position.x;}
                if(point.position.y > bMax.y) {bMax.y = point.position.y;}
                if(point.position.z > bMax.z) {bMax.z = point.position.z;}
            }

            // points needs at least one entry, or the average divides by zero.
            center /= points.Length;
            center.x = Mathf.Lerp(transform.position.x, center.x, positionMask.x);
            center.y = Mathf.Lerp(transform.position.y, center.y, positionMask.y);
            center.z = Mathf.Lerp(transform.position.z, center.z, positionMask.z);
            target.position = center;


            // Example: points at x 0 and 4 give a size of 4; with scaleMask.x 0.5 and its own
            // localScale.x of 1, the target gets 2.5.
            Vector3 scale = bMax - bMin;
            scale.x = Mathf.Lerp(transform.localScale.x, scale.x, scaleMask.x);
            scale.y = Mathf.Lerp(transform.localScale.y, scale.y, scaleMask.y);
            scale.z = Mathf.Lerp(transform.localScale.z, scale.z, scaleMask.z);
            target.localScale = scale;
        }

    }
}
