/*
 * Each LateUpdate, while AppManagerSomerville is in use and a main camera exists, points the
 * object's forward along the camera's backward direction, using the camera-rotated axis as up.
 */
using UnityEngine;

namespace brivatia
{
    public class Billboard : MonoBehaviour
    {
        void LateUpdate()
        {
            if (AppManagerSomerville.IsInUse)
            {
                var camera = AppManager.MainCamera;
                if (camera)
                {
                    Vector3 lookTarget = this.transform.position + camera.transform.rotation * Vector3.back;
                    var upAxis = camera.transform.rotation * this.axis;
                    this.transform.LookAt(lookTarget, upAxis);
                }
            }
        }
        public Vector3 axis = Vector3.up;
    }
}
