using UnityEngine;

namespace brivatia
{
    //This component should be attached to an object that only rotates around ONE axis
    //The rotation will make it face the direction that the two other objects form
    //if one goes up, the other one goes down, and it will rotate towards that direction
    public class TwoSidesBalanceObject : MonoBehaviour
    {
        [SerializeField] private Transform baseSide;
        [SerializeField] private Transform endSide;
        
        [SerializeField] private bool followX;
        [SerializeField] private bool followY;
        [SerializeField] private bool followZ;

        [SerializeField] private Collider[] myColliders;
        [SerializeField] private Collider[] sidesColliders;
        private Transform my;

        private void Start() {
            my = transform;

            // Every pairing of an own collider with a side collider ignores collisions, so the
            // sides never push this object.
            foreach(var c in myColliders)
                foreach(var oc in sidesColliders)
                    Physics.IgnoreCollision(c,oc);
        }

        private void Update()
        {
            // Copies only the chosen axes from baseSide and keeps the rest.
            Vector3 newPos = my.position;

            if(followX)
                newPos.x = baseSide.position.x;

            if(followY)
                newPos.y = baseSide.position.y;

            if(followZ)
                newPos.z = baseSide.position.z;

            my.position = newPos;

            // LookAt turns local forward toward endSide, so the up or down offset between the two
            // sides sets the tilt.
            my.LookAt(endSide.position);
        }
    }
}
