/*
 * Each frame sets the rigidbody's drag to waterDrag while its position is inside the shape named
 * simple_swimming_zone, and to airDrag otherwise.
 */
using UnityEngine;

namespace brivatia
{
    public class UnderwaterRigidbody : MonoBehaviour
    {
        [SerializeField] private float waterDrag = 1;
        
        [SerializeField] private Rigidbody rb;
        [SerializeField] private float airDrag;

        private void Update() {
            if(ShapeManager.IsInside("simple_swimming_zone", transform.position))
            {
                rb.drag = waterDrag;
            }
            else
            {
                rb.drag = airDrag;
            }
        }

        /// <summary>
        /// Runs in the editor and fills rb from this object when it is left empty.
        /// </summary>
        private void OnValidate() {
            if(!rb)
                rb = GetComponent<Rigidbody>();
        }
    }
}
