/*
 * Builds, simulates and draws a field of sticky balls, turning pointer or aim input into dragging
 * existing balls or pulling new rows of balls up out of a sea object. Start sets the singleton and
 * precomputes rotations. When a layout texture is set, Start also places one ball per non-white
 * pixel and then groups the balls by proximity. Each Update refreshes the push and pull distances,
 * reads input for the current interaction mode and advances the drag state machine in
 * UpdateUserMode. It then lets every group update, pushes overlapping balls in the last touched
 * group apart and draws all balls with instanced calls. Balls live in one list and are referred to
 * everywhere else by their index in it, so groups, connections and per-frame update lists all
 * store indices.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Owns every StickyBall and StickyBallGroup. Other scripts reach it through the static
    /// singleton, which is only set once Start has run.
    /// </summary>
    public class StickyBallManager : MonoBehaviour
    {
        /// <summary>
        /// Chooses the input source in Update. GameSculpting uses the position stored by
        /// SetUserInteraction, and DebugMouseInput raycasts the mouse onto a plane through this
        /// object. With None no input is read, so the state machine only ever sees no touch.
        /// </summary>
        public enum eInteractionMode
        {
            None,
            GameSculpting,
            DebugMouseInput
        }

        /// <summary>
        /// States of the drag state machine driven by UpdateUserMode. None is never stored; it only
        /// means no transition this frame.
        /// </summary>
        public enum eUserMode
        {
            None,
            AwaitingUserInteraction,
            DraggingBall,
            DraggingAir,
            DraggingFromSea,
        }

        public eInteractionMode interactionMode = eInteractionMode.GameSculpting;
        /// <summary>
        /// Amplitude of the size pulse in GetThrobScale; with the default 0.25 the multiplier is
        /// 1.25 plus 0.25 times the oscillator value.
        /// </summary>
        public float throbScaleExtra = 0.25f;
        /// <summary>
        /// Only x is read: it is passed to Utils.Oscillate in GetThrobScale, and an x of zero turns
        /// throbbing off so every element draws at scale 1.
        /// </summary>
        public Vector2 scaleThrobPeriodRange = new Vector2(4f, 6f);

        public StickyBallSea stickyBallSea;

        /// <summary>
        /// Size unit for the whole field: layout spacing, pick radii, row spacing, the per-frame
        /// drag cap and drawn size are all multiples of it.
        /// </summary>
        public float globalScale = 1f;
        /// <summary>
        /// Distance within which SetUpGroups links two balls, which in turn decides which balls
        /// share a group.
        /// </summary>
        public float ballConstraintRange = 1f;

        /// <summary>
        /// Copied into push_force_distance every Update; it is the radius in which
        /// UpdateCollisionForces looks for overlapping neighbours.
        /// </summary>
        public float pushConstraintRange = 0.9f;
        public float pullConstraintRange = 1.2f;

        /// <summary>
        /// These four are recomputed at the top of every Update from the two constraint ranges, so
        /// a value set from outside lasts only until the next frame.
        /// </summary>
        public float push_force_distance { get; set; }
        public float pull_force_distance { get; set; }
        public float push_force_distance_sq { get; set; }
        public float pull_force_distance_sq { get; set; }

        /// <summary>
        /// Cap, in units of globalScale, on how far a dragged ball moves in one frame; ClampedDrag
        /// shortens longer steps to it.
        /// </summary>
        public float userDragAllowed = 1f;
        public float travelAllowed = 1f;

        public Camera mainCamera;

        public Mesh mesh;
        public float visualBallScale = 1f;
        public float cursorScale = 0.5f;
        public Material material;

        /// <summary>
        /// Balls are only ever appended, so the index handed to OnSpawned always matches the ball's
        /// position in this list.
        /// </summary>
        private List<StickyBall> instances = new List<StickyBall>();
        private StickyBall selectedBall;
        private Vector3 dragStartWorldPosition;
        private Vector3 dragStartItemWorldPosition;
        private eUserMode userMode = eUserMode.AwaitingUserInteraction;
        /// <summary>
        /// Time spent in the current user mode; reset to zero on every transition.
        /// </summary>
        private float userModeTimer;
        /// <summary>
        /// Secondary stick reading when the touch began. Steering uses the offset from it, so a
        /// stick already held at touch time does not turn the drag.
        /// </summary>
        private Vector2 controllerValuesAtSpawn;

        private float throbTimer = 0f;

        /// <summary>
        /// Assigned in Start, so reading singleton before then gives null.
        /// </summary>
        private static StickyBallManager _instance;

        public static StickyBallManager singleton
        {
            get
            {
                return _instance;
            }
        }
        /// <summary>
        /// Ball count per row while dragging from the sea. Entry 0 is never read because the first
        /// row is the single start ball; once every later entry has been used, the drag switches to
        /// plain ball dragging.
        /// </summary>
        public int[] spawnAtLevel;

        /// <summary>
        /// Next entry of spawnAtLevel to use; reset to 1 at the start of each sea drag.
        /// </summary>
        private int groupDragCreateLevelIndex;
        /// <summary>
        /// Touch point where the sea drag began. Every new row is placed relative to this point,
        /// not to the previous row.
        /// </summary>
        private Vector3 lastDragSpawnPoint;
        private List<StickyBallGroup> groups = new List<StickyBallGroup>();
        /// <summary>
        /// First ball of the newest row and where it appeared. A further row spawns once this ball
        /// has moved 2 * globalScale away from that spot.
        /// </summary>
        private StickyBall lastSpawnedBall;
        private Vector3 lastSpawnedBallSpawnPosition;

        /// <summary>
        /// Indices of balls moved by UpdateBallDrag this frame. It is cleared at the start of
        /// Update, gates the collision pass and marks balls in the debug view.
        /// </summary>
        private List<int> updatedThisFrame = new List<int>();
        /// <summary>
        /// Group of the ball last grabbed or created; the collision pass runs over this group's
        /// members only. It stays -1 until a touch hits or creates a ball.
        /// </summary>
        private int lastUpdatedGroupIndex = -1;

        /// <summary>
        /// Indices of the row spawned just before, so each new row can be linked to it.
        /// </summary>
        private List<int> previousRow = new List<int>();
        /// <summary>
        /// Speed in units per second and heading in degrees of the held ball; grabbing an existing
        /// ball sets them to 2 and 0.
        /// </summary>
        private float currentDragSpeed;
        private float currentDragAngle;

        public List<StickyBall> ballPrefabs;

        /// <summary>
        /// Read once in Start. Each pixel that is not white becomes a ball, one globalScale cell
        /// per pixel.
        /// </summary>
        public Texture2D initialLayout;
        /// <summary>
        /// Unit vector in the XY plane: straight up rotated about Z by currentDragAngle; for
        /// example, 90 degrees gives (-1, 0, 0).
        /// </summary>
        private Vector3 currentDragDirection
        {
            get
            {
                Vector3 pos = Quaternion.AngleAxis(currentDragAngle, Vector3.forward) * Vector3.up;
                pos.z = 0f;
                return pos;
            }
        }

        /// <summary>
        /// Rotations about Z shared by all balls and sea elements, picked by index so instances
        /// look varied without per-ball storage.
        /// </summary>
        private Quaternion[] ballRotations = new Quaternion[7];

        // Start is called before the first frame update
        void Start()
        {
            _instance = this;

            for (int i = 0; i < ballRotations.Length; i++)
            {
                // Integer arithmetic gives 0, 60, 120 and so on up to 360 degrees, so the first
                // and last entries face the same way.
                ballRotations[i] = Quaternion.AngleAxis(i * 360 / (ballRotations.Length - 1), Vector3.forward);
            }

            if (initialLayout)
            {
                Color32[] color32s = initialLayout.GetPixels32();
                // Centres the layout horizontally on this object, using integer half width; for
                // example, width 9 starts 4 cells left. GetPixels32 lists the bottom row first, so
                // y grows upward from this object's height.
                Vector3 startPos = new Vector3(-initialLayout.width / 2, 0f, 0f) * globalScale + transform.position;
                int x = 0, y = 0;
                for (int i = 0; i < color32s.Length; i++)
                {
                    if (color32s[i] != Color.white)
                    {
                        Vector3 where = new Vector3(x, y, 0) * globalScale + startPos;
                        AddInstance(where);
                    }

                    // The pixel array is walked row by row, so x wraps to 0 and y advances at the
                    // end of each row.
                    x++;
                    if (x == initialLayout.width)
                    {
                        x = 0;
                        y++;
                    }
                }

                // Balls were added without a group, so connections and groups are built afterwards
                // in a single pass.
                SetUpGroups();
            }
        }

        /// <summary>
        /// Reads the held secondary horizontal and vertical axes of the current controller as one
        /// vector.
        /// </summary>
        private Vector2 GetSecondaryInput()
        {
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out float horiz, InputControllerSomerville.eTrigger.OnHeld);
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryVertical, out float vert, InputControllerSomerville.eTrigger.OnHeld);
            return new Vector2(horiz, vert);
        }

        /// <summary>
        /// Projects a world point onto the sea's wall plane along the camera ray through it, so the
        /// point keeps its on-screen position. Returns false with zero when the ray is parallel to
        /// the plane or the plane is behind the camera.
        /// </summary>
        bool Flatten(Vector3 realPosition, out Vector3 result)
        {
            Vector3 screenSpace = mainCamera.WorldToScreenPoint(realPosition);

            Ray ray = mainCamera.ScreenPointToRay(screenSpace);
            if (stickyBallSea.SeaWallPlane().Raycast(ray, out float enter))
            {
                result = ray.direction * enter + ray.origin;
                return true;
            }

            result = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Flattens the aim origin, then takes a tip aimLength along the aim's forward axis from
        /// that flattened origin and flattens the tip too. Only the tip is returned; the origin is
        /// used just for the debug drawing.
        /// </summary>
        bool FlattenWorldAim(Vector3 realPosition, Quaternion realRotation, float aimLength, out Vector3 worldAim)
        {
            if (!Flatten(realPosition, out Vector3 interactWorldPosition) ||
                !Flatten((realRotation * Vector3.forward) * aimLength + interactWorldPosition, out Vector3 aimWorldPosition))
            {
                worldAim = Vector3.zero;
                return false;
            }

            DebugManager.DrawCross(interactWorldPosition, 0.1f, Color.blue);
            DebugManager.DrawArrow(interactWorldPosition, aimWorldPosition, Color.red, 0f, true, false);

            worldAim = aimWorldPosition;
            return true;
        }

        /// <summary>
        /// Interaction state written by SetUserInteraction and read by Update in GameSculpting
        /// mode. The distance is fixed by the first hit of an interaction and kept until
        /// EndUserInteraction.
        /// </summary>
        bool currentInteractionTransformValid = false;
        float currentInteractionDistance;
        Vector3 currentInteractionPosition;

        /// <summary>
        /// Meant to be called every frame while an aim is active. The first call of an interaction
        /// casts the aim onto the sea's top plane to fix the aim length, and every call then stores
        /// the flattened aim tip. If that first raycast misses, the interaction stays invalid, so
        /// Update sees no touch, and the next call tries again.
        /// </summary>
        public void SetUserInteraction(Transform aimTransform)
        {
            if (!currentInteractionTransformValid)
            {
                Plane plane = stickyBallSea.SeaTopPlane();

                Ray ray = new Ray(aimTransform.position, aimTransform.forward);

                if (plane.Raycast(ray, out float enter))
                {
                    currentInteractionPosition = ray.direction * enter + ray.origin;
                    currentInteractionDistance = enter;
                    currentInteractionTransformValid = true;
                }
            }
            if (FlattenWorldAim(aimTransform.position, aimTransform.rotation, currentInteractionDistance, out Vector3 interactionPosition))
            {
                currentInteractionPosition = interactionPosition;
            }
        }

        /// <summary>
        /// Makes Update report no touch and makes the next SetUserInteraction measure the aim
        /// length afresh.
        /// </summary>
        public void EndUserInteraction()
        {
            currentInteractionTransformValid = false;
        }

        // Update is called once per frame
        void Update()
        {
            // throbTimer only ever grows, so the pulse keeps running for the life of the
            // component.
            float dt = Time.deltaTime;
            throbTimer += dt;

            // Must be cleared before UpdateUserMode, which refills it through UpdateBallDrag for
            // this frame's collision pass.
            updatedThisFrame.Clear();

            pull_force_distance = pullConstraintRange;
            push_force_distance = pushConstraintRange;

            pull_force_distance_sq = pull_force_distance * pull_force_distance;
            push_force_distance_sq = push_force_distance * push_force_distance;

            bool screen0 = false, screen1 = false;
            Vector3 nextPos = Vector3.zero;
            Vector3 posOnScreen = Vector3.zero;
            bool userWantsAction = false;

            if (interactionMode == eInteractionMode.GameSculpting)
            {
                // An active interaction counts as a held primary touch. No secondary touch exists
                // in this mode, so marking a group as falling away is only possible with the
                // mouse.
                screen0 = currentInteractionTransformValid;
                userWantsAction = currentInteractionTransformValid;
                nextPos = currentInteractionPosition;
            }
            else if (interactionMode == eInteractionMode.DebugMouseInput)
            {
                Vector3 normal = Vector3.back;
                Vector2 pos = Input.mousePosition;

                // Plane facing -Z through this object; hit points are then forced onto its z so
                // drags stay in one layer.
                Plane plane = new Plane(normal, transform.position);


                screen0 = Input.GetMouseButton(0);
                screen1 = Input.GetMouseButton(1);
                Ray ray = mainCamera.ScreenPointToRay(new Vector3(pos.x, pos.y, mainCamera.nearClipPlane));

                if (plane.Raycast(ray, out float point))
                {
                    nextPos = ray.direction * point + ray.origin;
                    nextPos.z = transform.position.z;
                    posOnScreen.x = (int)((nextPos.x - globalScale * 0.5f) / globalScale);
                    posOnScreen.x *= globalScale;
                    posOnScreen.y = (int)((nextPos.y + globalScale * 0.5f) / globalScale);
                    posOnScreen.y *= globalScale;
                    posOnScreen.z = nextPos.z;
                    userWantsAction = true;

                    DebugManager.DrawCircle(Vector3.forward, nextPos, globalScale * cursorScale * 2f, 10, Color.white, 0f, true, false);
                }
            }

            if (userWantsAction)
            {
                DebugManager.DrawCircle(Vector3.forward, nextPos, globalScale * cursorScale * 2f, 10, Color.white, 0f, true, false);
            }

            // The primary touch counts only when a position was found, so a click that misses the
            // plane neither starts nor continues a drag.
            UpdateUserMode(dt, screen0 && userWantsAction, screen1, nextPos);

            // Rebuilds every connection and group from current positions, which can merge or split
            // groups that dragging has moved together or apart.
            if (Input.GetKeyDown(KeyCode.B))
            {
                DebugManager.PostMessage("Rebuilt constraints");
                SetUpGroups();
            }

            for (int i = 0; i < groups.Count; i++)
            {
                groups[i].OnUpdate(dt, this);
            }

            // Only the last touched group is de-overlapped, and only on frames where a drag
            // actually moved a neighbour.
            if (updatedThisFrame.Count > 0)
            {
                UpdateCollisionForces(groups[lastUpdatedGroupIndex].Members, dt);
            }

            DoRender();

            if (HelperEditorSettings.DebugShowStickBallsDebug)
            {
                DrawDebug();
            }
        }

        /// <summary>
        /// Draws all balls in batches of at most 1000 matrices. For example, 2500 balls draw as
        /// 1000, then 1000, then a new array of 500. The last array is sized to what remains, so
        /// the final batch fills exactly and nothing is left to draw after the loop.
        /// </summary>
        private void DoRender()
        {
            int total = instances.Count;
            int left = total;

            //can't draw more than 1023, so we need to run in fewer batches
            int batchSize = 0;
            int maxBatchSize = 1000;      //can't be massive because of memory allocations each frame
            Matrix4x4[] matrices = new Matrix4x4[Mathf.Min(maxBatchSize, left)];

            Quaternion noRotation = Quaternion.identity;

            for (int i = 0; i < total; i++)
            {
                float scale = GetThrobScale(i);
                Vector3 scaleVec = new Vector3(scale, scale, scale);

                // Rotation and pulse phase depend only on the index, so each ball keeps the same
                // look from frame to frame.
                matrices[batchSize++] = Matrix4x4.TRS(instances[i].Position, presetRandomRotation(i), scaleVec);

                if (batchSize >= matrices.Length)
                {
                    Graphics.DrawMeshInstanced(mesh, 0, material, matrices);

                    left -= batchSize;
                    batchSize = 0;

                    //can't allocate more than this much each frame, so we need to shrink the memory usage
                    int newAlloc = Mathf.Min(maxBatchSize, left);
                    if (newAlloc != matrices.Length && newAlloc > 0)
                    {
                        matrices = new Matrix4x4[newAlloc];
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the direction but caps the length at maxDrag; a step of length 3 with maxDrag 1
        /// becomes length 1. A zero step returns early rather than being normalized.
        /// </summary>
        private Vector3 ClampedDrag(Vector3 fullDrag, float maxDrag)
        {
            if (fullDrag == Vector3.zero)
            {
                return Vector3.zero;
            }
            return Mathf.Min(maxDrag, fullDrag.magnitude) * fullDrag.normalized;
        }

        /// <summary>
        /// Advances the drag state machine by one frame. Each case either picks the next mode or
        /// leaves None, which keeps the current mode and adds to userModeTimer.
        /// </summary>
        private void UpdateUserMode(float elapsed, bool userIsTouchingScreen0, bool userIsTouchingScreen1, Vector3 worldTouchPosition)
        {
            Vector2 secondary = GetSecondaryInput();

            eUserMode next = eUserMode.None;

            switch (userMode)
            {
                case eUserMode.AwaitingUserInteraction:
                    {
                        if (userIsTouchingScreen0)
                        {
                            dragStartWorldPosition = worldTouchPosition;

                            controllerValuesAtSpawn = secondary;

                            // A touch within 2 * globalScale of a ball grabs the nearest one. A
                            // touch that hits no ball only does something below the sea's surface.
                            int closest = FindClosestBallInRange(worldTouchPosition, globalScale * 2f);

                            if (closest != -1)
                            {
                                selectedBall = GetBallAtIndex(closest);
                                lastUpdatedGroupIndex = selectedBall.ourGroupIndex;
                                dragStartItemWorldPosition = selectedBall.Position;

                                currentDragSpeed = 2f;
                                currentDragAngle = 0f;

                                next = eUserMode.DraggingBall;
                            }
                            else
                            {
                                // Below the sea surface, a touch that hits no ball starts a new
                                // group holding one ball. The drag then pulls rows out of the sea
                                // behind that ball.
                                if (worldTouchPosition.y <= stickyBallSea.Position.y)
                                {
                                    //we are clicking into a new group which isn't near any ducks
                                    //create a new group and sneak in the object into there
                                    StickyBallGroup newGroup = CreateNewGroup();

                                    StickyBall startBall = AddInstance(worldTouchPosition, newGroup.groupIndex);

                                    groupDragCreateLevelIndex = 1;
                                    previousRow.Clear();
                                    previousRow.Add(startBall.ourIndex);
                                    lastDragSpawnPoint = worldTouchPosition;

                                    selectedBall = startBall;
                                    lastSpawnedBall = startBall;
                                    lastSpawnedBallSpawnPosition = lastSpawnedBall.Position;
                                    lastUpdatedGroupIndex = selectedBall.ourGroupIndex;
                                    dragStartItemWorldPosition = selectedBall.Position;
                                    next = eUserMode.DraggingFromSea;
                                }
                            }
                        }
                        else if (userIsTouchingScreen1)
                        {
                            // The secondary button marks the nearest ball's whole group as falling
                            // away, using a tighter pick radius of one globalScale.
                            int closest = FindClosestBallInRange(worldTouchPosition, globalScale);

                            if (closest != -1)
                            {
                                selectedBall = GetBallAtIndex(closest);
                                groups[selectedBall.ourGroupIndex].fallingAway = true;
                            }
                        }
                    }
                    break;
                case eUserMode.DraggingBall:
                    {
                        if (!userIsTouchingScreen0)
                        {
                            next = eUserMode.AwaitingUserInteraction;
                        }
                        else
                        {
                            // Stick offset from its rest value turns the heading by 90 degrees per
                            // second per unit, and both axes add. Full right with no vertical
                            // input therefore turns 90 degrees each second.
                            Vector2 offset = secondary - controllerValuesAtSpawn;
                            currentDragAngle += (offset.x) * elapsed * 90f;
                            currentDragAngle += (offset.y) * elapsed * 90f;

                            // While held, the ball keeps moving along the heading at
                            // currentDragSpeed; the touch position itself does not steer it.
                            Vector3 diff = (currentDragDirection) * currentDragSpeed * elapsed;
                            diff.z = 0f;

                            if (diff != Vector3.zero)
                            {
                                selectedBall.Position += ClampedDrag(diff, userDragAllowed * globalScale);
                                // Walks out over connections so neighbours follow the moved ball.
                                UpdateBallDrag(selectedBall);
                            }
                        }
                    }
                    break;
                case eUserMode.DraggingAir:
                    {
                        if (!userIsTouchingScreen0)
                        {
                            next = eUserMode.AwaitingUserInteraction;
                        }
                    }
                    break;
                case eUserMode.DraggingFromSea:
                    {
                        if (!userIsTouchingScreen0)
                        {
                            next = eUserMode.AwaitingUserInteraction;
                            break;
                        }
                        // Once every row has spawned, the same ball stays selected and plain
                        // dragging takes over.
                        if (groupDragCreateLevelIndex >= spawnAtLevel.Length)
                        {
                            dragStartItemWorldPosition = selectedBall.Position;
                            next = eUserMode.DraggingBall;
                            break;
                        }

                        Vector2 offset = secondary - controllerValuesAtSpawn;
                        currentDragAngle += (offset.x) * elapsed * 90f;
                        currentDragAngle += (offset.y) * elapsed * 90f;

                        Vector3 diff = (currentDragDirection) * currentDragSpeed * elapsed;
                        diff.z = 0f;

                        if (diff != Vector3.zero)
                        {
                            selectedBall.Position += ClampedDrag(diff, userDragAllowed * globalScale);
                            UpdateBallDrag(selectedBall);

                            float minSeparation = globalScale * 2f;

                            // Spacing is measured on the newest row's first ball. With globalScale
                            // 1, a further row spawns once that ball is 2 units from where it
                            // appeared.
                            diff = lastSpawnedBall.Position - lastSpawnedBallSpawnPosition;
                            if (diff.magnitude >= globalScale * 2f)
                            {
                                float verticalLift = diff.y;

                                // Raises the sea at that ball by half of its vertical lift.
                                stickyBallSea.OnUserInteract(lastSpawnedBall.Position, verticalLift * 0.5f);

                                List<int> spawnedIndexes = new List<int>();

                                int spawnCount = spawnAtLevel[groupDragCreateLevelIndex];
                                for (int n = 0; n < spawnCount; n++)
                                {
                                    // Each row starts one separation back along the drag direction
                                    // from the original touch point and runs to the right, one
                                    // separation per ball.
                                    Vector3 where = -diff.normalized * minSeparation + lastDragSpawnPoint;
                                    where += new Vector3(minSeparation * n, 0, 0);
                                    where.z = lastDragSpawnPoint.z;

                                    StickyBall newNode = AddInstance(where, lastUpdatedGroupIndex);
                                    spawnedIndexes.Add(newNode.ourIndex);

                                    if (n == 0)
                                    {
                                        lastSpawnedBall = newNode;
                                        lastSpawnedBallSpawnPosition = newNode.Position;
                                    }
                                }

                                for (int n = 0; n < spawnedIndexes.Count; n++)
                                {
                                    StickyBall spawned = GetBallAtIndex(spawnedIndexes[n]);
                                    List<int> connectTo = new List<int>();

                                    // Centres the new row on the previous one. A row of 3 after a
                                    // row of 1 gives offsets -1, 0 and 1, so only the middle ball
                                    // links to the earlier ball. Every ball also links to its left
                                    // and right neighbours in its own row.
                                    int offsetFrom = n - (spawnedIndexes.Count - previousRow.Count) / 2;
                                    if (offsetFrom >= 0 && offsetFrom < previousRow.Count)
                                    {
                                        connectTo.Add(previousRow[offsetFrom]);
                                    }

                                    if (n > 0)
                                    {
                                        connectTo.Add(spawnedIndexes[n - 1]);
                                    }
                                    if (n < spawnedIndexes.Count - 1)
                                    {
                                        connectTo.Add(spawnedIndexes[n + 1]);
                                    }
                                    spawned.AddNewConnections(connectTo);
                                }

                                // The new row becomes the one the next row links to.
                                previousRow = spawnedIndexes;

                                groupDragCreateLevelIndex++;
                            }
                        }
                    }
                    break;
            }

            if (next == eUserMode.None)
            {
                userModeTimer += elapsed;
            }
            else
            {
                userMode = next;
                userModeTimer = 0f;
            }
        }

        /// <summary>
        /// For each listed ball, adds up the push vectors from every other listed ball within
        /// push_force_distance and moves the ball by that sum. Balls moved earlier in the loop are
        /// already at their new positions when later balls test against them, so the result depends
        /// on list order.
        /// </summary>
        private void UpdateCollisionForces(List<int> balls, float elapsed)
        {
            int found = 0;
            int pushed = 0;
            for (int i = 0; i < balls.Count; i++)
            {
                StickyBall current = GetBallAtIndex(balls[i]);
                // Excludes the ball itself by index; a null result means no neighbours.
                List<int> ballsNear = FindBallsInRange(current.Position, push_force_distance, balls[i], balls);
                if (ballsNear != null)
                {
                    Vector3 push = Vector3.zero;
                    foreach (int near in ballsNear)
                    {
                        found++;
                        if (current.CalcIntersectionPushDirection(instances[near].Position, out Vector3 repVector))
                        {
                            pushed++;
                            push += repVector;
                        }
                    }

                    current.Position += push;
                }
            }
        }

        private void ProcessBalls(float elapsed)
        {
            for (int j = 0; j < 3; j++)
            {
                if (j == 0)
                {
                    for (int i = 0; i < instances.Count; i++)
                    {
                        instances[i].currentForce = Vector3.zero;
                    }
                }
                else if (j == 1)
                {
                    for (int i = 0; i < instances.Count; i++)
                    {
                        instances[i].GatherForces();
                    }
                }
                else if (j == 2)
                {
                    for (int i = 0; i < instances.Count; i++)
                    {
                        instances[i].ResolveForce(elapsed);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a ball whose index is its position in instances. With a group index it joins
        /// that group at once; with the default -1 it stays groupless until SetUpGroups runs.
        /// </summary>
        private StickyBall AddInstance(Vector3 position, int groupIndex = -1)
        {
            StickyBall newInstance = new StickyBall();

            newInstance.OnSpawned(position, this, instances.Count);

            instances.Add(newInstance);

            if (groupIndex != -1)
            {
                newInstance.ourGroupIndex = groupIndex;
                groups[groupIndex].Members.Add(newInstance.ourIndex);
            }

            return newInstance;
        }

        /// <summary>
        /// Returns null for out-of-range indices instead of throwing.
        /// </summary>
        public StickyBall GetBallAtIndex(int index)
        {
            if (index >= 0 && index < instances.Count)
            {
                return instances[index];
            }
            return null;
        }

        /// <summary>
        /// Returns the indices of balls within range, inclusive, of position. It searches every
        /// ball or only the given index list, and skips ignoreIndex. When nothing matches it
        /// returns null rather than an empty list, so callers must check for null.
        /// </summary>
        private List<int> FindBallsInRange(Vector3 position, float range, int ignoreIndex = -1, List<int> searchArray = null)
        {
            float rangeSq = range * range;

            List<int> results = null;

            for (int i = 0; i < (searchArray != null ? searchArray.Count : instances.Count); i++)
            {
                int ballIndex = searchArray != null ? searchArray[i] : i;
                if (ballIndex == ignoreIndex)
                {
                    continue;
                }

                Vector3 diff = (instances[ballIndex].Position - position);
                if (diff.sqrMagnitude <= rangeSq)
                {
                    if (results == null)
                    {
                        results = new List<int>();
                    }
                    results.Add(ballIndex);
                }
            }

            return results;
        }

        /// <summary>
        /// Linear scan for the nearest ball whose squared distance is at most range squared;
        /// returns -1 when there is none. bestSq starts above the range so the first ball in range
        /// is accepted, and on a tie the earlier index is kept.
        /// </summary>
        private int FindClosestBallInRange(Vector3 position, float range)
        {
            int closest = -1;
            float rangeSq = range * range;
            float bestSq = rangeSq + 1f;

            for (int i = 0; i < instances.Count; i++)
            {
                float dist = (instances[i].Position - position).sqrMagnitude;
                if (dist >= bestSq)
                {
                    continue;
                }
                if (dist > rangeSq)
                {
                    continue;
                }
                bestSq = dist;
                closest = i;
            }

            return closest;
        }

        /// <summary>
        /// A group's index is its position in groups, and it stays valid only until SetUpGroups
        /// clears the list.
        /// </summary>
        private StickyBallGroup CreateNewGroup()
        {
            StickyBallGroup result = new StickyBallGroup();
            result.groupIndex = groups.Count;
            groups.Add(result);
            return result;
        }

        /// <summary>
        /// Rebuilds every connection from distance alone, then splits the balls into groups by
        /// connectivity. Each ball not yet grouped seeds a new group of everything FindAllConnected
        /// returns for it, and each ball is then told its group index. Groups created earlier, such
        /// as one from a sea drag, are thrown away and rebuilt.
        /// </summary>
        private void SetUpGroups()
        {
            for (int i = 0; i < instances.Count; i++)
            {
                instances[i].ClearConnections();
            }

            for (int i = 0; i < instances.Count; i++)
            {
                // No index is ignored, so the ball's own index is among its results.
                List<int> objects = FindBallsInRange(instances[i].Position, ballConstraintRange);
                if (objects != null)
                {
                    instances[i].AddNewConnections(objects);
                }
            }

            groups.Clear();

            List<int> connectedSet = new List<int>();

            for (int i = 0; i < instances.Count; i++)
            {
                if (connectedSet.Contains(i))
                {
                    continue;
                }

                List<int> connected = instances[i].FindAllConnected();
                StickyBallGroup result = CreateNewGroup();
                result.Members.AddRange(connected);
                connectedSet.AddRange(connected);
            }

            for (int i = 0; i < groups.Count; i++)
            {
                StickyBallGroup result = groups[i];

                for (int j = 0; j < result.Members.Count; j++)
                {
                    GetBallAtIndex(result.Members[j]).ourGroupIndex = i;
                }
            }
        }

        /// <summary>
        /// Breadth-first walk outward from the dragged ball over AllConnections. A neighbour joins
        /// the walk only when its DiscreteUpdate returns true, so spreading stops at balls that did
        /// not move. Each moved ball is also recorded for the collision pass, and the updated list
        /// passed to every DiscreteUpdate holds the balls already moved in this walk.
        /// </summary>
        private void UpdateBallDrag(StickyBall masterBall)
        {
            List<int> originalSearch = new List<int>();
            List<int> updated = new List<int>();
            originalSearch.Add(masterBall.ourIndex);
            updated.Add(masterBall.ourIndex);

            int start = 0;
            int searchIterationIndex = 0;

            while (start < originalSearch.Count)
            {
                int end = originalSearch.Count - start;

                // limit is taken before the pass, so balls found during this pass are expanded in
                // the next one, and start then skips past the layer just handled.
                int limit = originalSearch.Count, idx = start;

                for (; idx < limit; idx++)
                {
                    List<int> index = GetBallAtIndex(originalSearch[idx]).AllConnections;
                    foreach (int next in index)
                    {
                        // Balls already in the walk are skipped. A ball whose DiscreteUpdate
                        // returned false is not added, so another neighbour can try it again.
                        if (originalSearch.Contains(next))
                        {
                            continue;
                        }
                        StickyBall connectedBall = GetBallAtIndex(next);

                        bool applied = connectedBall.DiscreteUpdate(updated);
                        if (applied)
                        {
                            originalSearch.Add(next);
                            updatedThisFrame.Add(next);
                            updated.Add(connectedBall.ourIndex);
                        }
                    }
                }

                start += end;
                searchIterationIndex++;
            }
        }

        /// <summary>
        /// Gives alternate groups white and yellow, crosses balls moved this frame and draws an
        /// arrow along each of a ball's Connections.
        /// </summary>
        private void DrawDebug()
        {
            for (int i = 0; i < groups.Count; i++)
            {
                StickyBallGroup group = groups[i];
                Color col = (i % 2 == 0) ? Color.white : Color.yellow;

                for (int j = 0; j < group.Members.Count; j++)
                {
                    int index = group.Members[j];
                    StickyBall instance = instances[index];

                    if (updatedThisFrame.Contains(index))
                    {
                        DebugManager.DrawCross(instance.Position, 0.4f * globalScale, col);
                    }

                    foreach (var connection in instance.Connections)
                    {
                        DebugManager.DrawArrow(instance.Position, GetBallAtIndex(connection).Position, col, 0.1f * globalScale);
                    }
                }
            }
        }

        /// <summary>
        /// Shifts each index's time by index times 1.618034 so neighbours do not pulse in step.
        /// Returns exactly 1 when throbbing is off or before the first Update has advanced the
        /// timer. Otherwise the result also includes globalScale and visualBallScale.
        /// </summary>
        public float GetThrobScale(int index)
        {
            if (scaleThrobPeriodRange.x == 0f)
            {
                return 1f;
            }
            if (throbTimer == 0f)
            {
                return 1f;
            }
            float curTime = throbTimer;
            float pref = Utils.Oscillate(curTime + index * 1.618034f, scaleThrobPeriodRange.x);

            return ((pref * throbScaleExtra) + throbScaleExtra + 1f) * (globalScale * visualBallScale);
        }

        public Quaternion presetRandomRotation(int index)
        {
            // Cycles through the preset rotations by index; index 9 uses entry 2.
            return ballRotations[index % ballRotations.Length];
        }
    }
}
