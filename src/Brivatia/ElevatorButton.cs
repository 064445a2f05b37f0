/*
 * A grabbable call button. While grabbed, it asks its elevator to go to its floor and shows the
 * lit material until the elevator calls TurnOff.
 */
using UnityEngine;

namespace brivatia
{
    public class ElevatorButton : BaseInteractible
    {
        public int floorNumber;
        public RegularElevator elevator;
        [SerializeField] private Renderer rend;
        [SerializeField] private Material regularMat;
        [SerializeField] private Material litMat;
        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            elevator.GoToFloor(floorNumber);
            rend.material = litMat;
        }

        public void TurnOff() {
            rend.material = regularMat;
        }
    }
}
