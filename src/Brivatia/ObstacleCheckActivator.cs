/*
 * Each frame casts a line from this object to a local end point against the chosen layers.
 * activeWhenOpen is shown when nothing is hit, and activeWhenClosed when something is.
 */
using UnityEngine;

namespace brivatia
{
    public class ObstacleCheckActivator : MonoBehaviour
    {
        [SerializeField, ScenePointAttribute(Space.Self,false,displayByDefault=true)]
        private Vector3 endCheck = Vector3.forward;
        /// <summary>
        /// Layers 8 and 16, so 256 | 65536 = 65792.
        /// </summary>
        [SerializeField] private LayerMask layermask = 1 << 8 | 1 <<16;

        [Space]
        [SerializeField] private GameObject activeWhenOpen;
        [SerializeField] private GameObject activeWhenClosed;

        private bool isOpen;

        private void Update() {
            isOpen = !Physics.Linecast(transform.position, transform.TransformPoint(endCheck),layermask); 

            // SetActive is called only when the state differs, and unassigned objects are skipped.
            if(activeWhenOpen && activeWhenOpen.activeSelf != isOpen)
                activeWhenOpen.SetActive(isOpen);

            if(activeWhenClosed && activeWhenClosed.activeSelf == isOpen)
                activeWhenClosed.SetActive(!isOpen);
        }
    }
}
