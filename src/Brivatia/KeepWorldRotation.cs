/*
 * Records this object's world rotation at Start and reapplies it every frame, so rotating the
 * parent does not turn it.
 */
using UnityEngine;

namespace brivatia
{
    public class KeepWorldRotation : MonoBehaviour
    {
        Quaternion rotation;
        Transform my;

        void Start()
        {
            my = this.transform;
            this.rotation = my.rotation;
        }

        void Update()
        {
            my.rotation = this.rotation;
        }
    }
}
