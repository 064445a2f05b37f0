/*
 * Moves an elevator pivot between floors defined by a chain of offsets, and spawns a door and a
 * call button at each floor. Floor 0 is the spawn position, and floor i+1 is floor i plus
 * movements[i]. While the player is in the zone, the in-cabin panel is shown and driven, and
 * during travel the player is pinned to the pivot. GoToFloor closes the old floor's doors and
 * starts the trip; on arrival the new floor's doors open, its button is unlit and the panel marks
 * it.
 */
using UnityEngine;

namespace brivatia
{
    public class RegularElevator : SpawnableItem
    {
        [SerializeField] private Transform pivot;
        [SerializeField] private ZoneBase zone;
        [SerializeField] private Vector3[] movements;
        [SerializeField] private ElevatorDoors doorPrefab;
        [SerializeField] private ElevatorButton buttonPrefab;
        [SerializeField] private ElevatorPanel panel;
        [SerializeField] private float speed = 1;
        [SerializeField] private AnimationCurve moveCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        private Vector3 origin;
        private Vector3 currentStartPos;
        private Vector3 currentDestination;
        private Vector3[] destinations;
        private ElevatorDoors[] doors;
        private ElevatorButton[] buttons;
        private int currentFloor;
        private float traveledDistance;
        private float distanceToTravel;
        private bool isMoving;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            origin = pivot.localPosition;
            // One more slot than movements, to hold floor 0.
            destinations = new Vector3[movements.Length + 1];
            doors = new ElevatorDoors[movements.Length + 1];
            buttons = new ElevatorButton[movements.Length + 1];

            Vector3 cumPosition = pivot.localPosition;
            destinations[0] = cumPosition;

            doors[0] = AppManagerSomerville.singleton.gameStatus.entityManager.SpawnHelper(doorPrefab, pivot.position, pivot.rotation) as ElevatorDoors;
            // Only the starting floor's doors open at spawn, because the cabin waits there.
            doors[0].Open();
            buttons[0] = AppManagerSomerville.singleton.gameStatus.entityManager.SpawnHelper(buttonPrefab, pivot.position, pivot.rotation) as ElevatorButton;
            buttons[0].elevator = this;
            buttons[0].floorNumber = 0;

            for (int i = 0; i < movements.Length; i++) {
                destinations[i + 1] = cumPosition += movements[i];
                // Each door and button is placed at the world pivot position shifted by its offset
                // from the origin. For example, movements [(0,3,0)] puts floor 1 at pivot.position
                // + (0,3,0).
                doors[i + 1] = AppManagerSomerville.singleton.gameStatus.entityManager.SpawnHelper(doorPrefab, pivot.position + (cumPosition - origin), pivot.rotation) as ElevatorDoors;
                buttons[i + 1] = AppManagerSomerville.singleton.gameStatus.entityManager.SpawnHelper(buttonPrefab, pivot.position + (cumPosition - origin), pivot.rotation) as ElevatorButton;
                buttons[i + 1].elevator = this;
                buttons[i + 1].floorNumber = i + 1;
            }

            panel.SetCurrentFloor(0);
            // The panel starts hidden and opens when the player enters the zone.
            panel.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady) {
                Transform playerTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
                if (zone.IsInside(playerTransform.position)) {
                    if (!panel.gameObject.activeInHierarchy) {
                        panel.gameObject.SetActive(true);
                        panel.Open();
                    }
                    panel.OnUpdate();
                    if (isMoving) playerTransform.position = pivot.position;
                }
                else if (panel.gameObject.activeInHierarchy) {
                    panel.Close();
                    panel.OnUpdate();
                }
                if (!isMoving) return;
                // Travel advances at speed units of path length per second, so a 6-unit trip at
                // speed 1 takes six seconds, eased by moveCurve.
                traveledDistance += speed * Time.deltaTime;
                SetValue(Mathf.Clamp01(traveledDistance / distanceToTravel));
                if (traveledDistance >= distanceToTravel) {
                    doors[currentFloor].Open();
                    buttons[currentFloor].TurnOff();
                    panel.SetCurrentFloor(currentFloor);
                    isMoving = false;
                }
            }
        }

        private void OnDrawGizmosSelected()
        {
            Vector3 originPos = pivot.position;
            for (int i = 0; i < movements.Length; i++) {
                DebugManager.DrawArrow(originPos, originPos += pivot.InverseTransformVector(movements[i]), Color.cyan);
            }
        }

        public void SetValue(float openness)
        {
            pivot.localPosition = Vector3.Lerp(currentStartPos, currentDestination, moveCurve.Evaluate(openness));
        }

        public void GoToFloor(int floorNumber) 
        {
            // A request for the floor already current is ignored, including one already being
            // travelled to. Any other request made mid-trip restarts the trip from the pivot's
            // present position.
            if (currentFloor == floorNumber) return;
            floorNumber = Mathf.Clamp(floorNumber, 0, movements.Length);
            currentStartPos = pivot.localPosition;
            currentDestination = destinations[floorNumber];
            traveledDistance = 0;
            distanceToTravel = Vector3.Magnitude(currentDestination - currentStartPos);
            // Closes the doors and unlights the button of the floor being left, before
            // currentFloor changes.
            doors[currentFloor].Close();
            buttons[currentFloor].TurnOff();
            currentFloor = floorNumber;
            isMoving = true;
        }

        public Vector3 GetFloorPosition(int floorNumber)
        {
            // Sums the first floorNumber movements, starting from the pivot's current local
            // position rather than from origin.
            Vector3 result = pivot.localPosition;
            for (int i = 0; i < floorNumber; i++) {
                result += movements[i];
            }
            return result;
        }
    }
}
