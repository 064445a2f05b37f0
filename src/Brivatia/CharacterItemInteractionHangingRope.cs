/*
 * Drives a hanging rope that a character can grab and swing; the rope is a LineRenderer whose
 * vertices are stored as offsets from ropePivot. Each frame OnUpdate first runs UpdateState, which
 * picks the rope vertex and world point the hands hold and poses both hands through biped IK. It
 * then runs UpdateRope, which rebuilds every vertex from that grab point, a damped swing speed and
 * a floor raycast. The state step reads the reachesGround flag, vertex count and attachment
 * position left by the previous rope step. lockMovement, set by the grab logic, is what
 * IsActionAllowed uses to block walking.
 */
using UnityEngine;

namespace brivatia
{
    public class CharacterItemInteractionHangingRope : CharacterItemInteractionBase
    {
        #region Interaction state machine

        /// <summary>
        /// Idle waits for a client, ReachingForItem picks the grab point once, and UsingItem
        /// follows input every frame. PuttingDownItem and Finish each last one update before the
        /// client is released and Idle returns. None is never stored; UpdateState uses it to mean
        /// no transition this frame.
        /// </summary>
        private enum eState
        {
            None,
            Idle,
            ReachingForItem,
            UsingItem,
            PuttingDownItem,
            Finish
        }
        #endregion

        #region Inspector fields
        /// <summary>
        /// Layers hit by the floor raycast and by the sideways sphere casts that stop swinging
        /// vertices at walls.
        /// </summary>
        [Space]
        [SerializeField] private LayerMask ground = 0x10100;
        
        [Space]
        [SerializeField] private Transform ropePivot;
        [SerializeField] private LineRenderer line;
        
        /// <summary>
        /// Sets the vertex count together with maxBoneDistance, and scales the grab-height mapping,
        /// the bend shape and the sideways lift in UpdateRope.
        /// </summary>
        public float ropeLength = 8;
        [Space]
        [SerializeField] private float armRange = 0.5f;
        [SerializeField] private float armSpeed = 5;
        /// <summary>
        /// speedInfluence turns swing speed into the sideways offset of free vertices; catchUpSpeed
        /// is the per-second rate at which each vertex eases toward that offset.
        /// </summary>
        [SerializeField] private float speedInfluence = 0.1f;
        [SerializeField] private float catchUpSpeed = 3;
        
        [Space]
        [SerializeField,Tooltip("The force we give to the rope")] private float force = 1;
        /// <summary>
        /// Applied per frame, not per second: UpdateRope subtracts currentAngle times this from
        /// currentSpeed and then multiplies by speedConservation, so without input the swing
        /// springs back and dies away, losing about 0.8% of speed each frame at 0.992.
        /// </summary>
        [SerializeField,Tooltip("The force that pulls us back based on our angle, elasticity")] private float pullBackForce = .09f;
        [SerializeField,Tooltip("The limit on velocity to prevent us from going in circles")] private float speedConservation = 0.992f;
        /// <summary>
        /// Spacing between rope vertices: the count is (int)(ropeLength / maxBoneDistance) + 1, so
        /// a length of 8 with spacing 0.5 gives 17 vertices. Half of it is also the sphere-cast
        /// radius.
        /// </summary>
        [SerializeField]
        private float maxBoneDistance = 0.4f;

        /// <summary>
        /// Moved every frame to the last vertex. When it is unset, UpdateRope skips the floor
        /// raycast, so the rope never counts as reaching the ground.
        /// </summary>
        [Space]
        [SerializeField] private Transform ropeAttachment ;//where we attach the item to the rope
        

        #endregion


        #region PUBLIC METHODS ---------------------

        /// <summary>
        /// Running is refused in both forms; plain movement is refused only while lockMovement is
        /// set by the grab logic.
        /// </summary>
        public override bool IsActionAllowed(PlayerStatus.ePlayerAction action)
        {
            if (action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside
                || action == PlayerStatus.ePlayerAction.RunWhenOutside
                || (lockMovement && action == PlayerStatus.ePlayerAction.MoveAround))
                return false;

            return true;
        }

        /// <summary>
        /// Returns before the base update when the game or main player is not ready or no time
        /// passed. State runs before the rope so UpdateRope builds the vertices from this frame's
        /// grab point.
        /// </summary>
        public override void OnUpdate(float deltaTime)
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady || deltaTime <= 0)
                return;
            
            base.OnUpdate(deltaTime);

            UpdateState(deltaTime);

            UpdateRope(deltaTime);
        }

        /// <summary>
        /// A case sets newState only to move on; otherwise it stays None and stateTimer keeps
        /// counting instead of resetting.
        /// </summary>
        private void UpdateState(float deltaTime)
        {
            eState newState = eState.None;

            switch (currentState)
            {
                case eState.Idle:
                {
                    if (currentClient)
                    {
                        newState = eState.ReachingForItem;
                    }
                    break;
                }

                case eState.ReachingForItem:
                {
                    if (currentClient)
                    {
                        // Cached for UpdateHandsIK: the client's biped IK manager, or null when it
                        // has none.
                        EntityComponentIKManagerBiped ikManager =
                            currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
                        bipedIKManager = ikManager ? ikManager.bipedIKManager : null;

                        var myTransform = currentClient.transform;
                        var reach = currentClient.cached_EntityComponentInteractionController.HorizontalReach;

                        bool grabbedRopeEnd = false;
                        // The rope end is only taken when the rope reached the ground on the
                        // previous UpdateRope and the attachment lies within the client's
                        // horizontal reach, compared as squared lengths against the full 3D
                        // offset.
                        if (reachesGround)
                        {
                            Vector3 distance = ropeAttachment.position - myTransform.position;
                            if (distance.sqrMagnitude < reach * reach)
                            {
                                // Holding the last vertex leaves grabbingRope false, so UsingItem
                                // treats the character as carrying the end instead of gripping
                                // mid-rope.
                                grabIndex = line.positionCount - 1;
                                grabbingRope = false;
                                grabPoint = line.GetPosition(grabIndex) + ropePivot.position;
                                grabbedRopeEnd = true;
                            }
                        }

                        if (!grabbedRopeEnd)
                        {
                            // Otherwise a shoulder-height hand point is projected onto the
                            // bounding zone, and its depth below the pivot becomes a vertex index.
                            Vector3 hand = myTransform.position + Vector3.up * shoulderHeight;

                            grabPoint = boundingZone.GetClosestPoint(hand);

                            float index = grabPoint.y;
                            index -= ropePivot.position.y;
                            // index is the fraction of ropeLength below the pivot: pivot at y 10,
                            // point at y 6 and ropeLength 8 give 0.5; with 17 vertices, (int)(0.5
                            // * 17) - 1 selects vertex 7.
                            index *= -1 / ropeLength;

                            grabIndex = (int) (index * line.positionCount) - 1;
                            // grabPoint snaps to that vertex in world space, since vertices are
                            // stored relative to the pivot; only an index landing on the last
                            // vertex counts as holding the end.
                            grabPoint = line.GetPosition(grabIndex) + ropePivot.position;
                            grabbingRope = !(grabIndex == line.positionCount - 1);
                            lockMovement = true;
                        }

                        UpdateHandsIK();
                        newState = eState.UsingItem;
                    }
                    else
                    {
                        newState = eState.PuttingDownItem;
                    }
                    break;
                }

                case eState.UsingItem:
                {
                    // Releasing the interaction input ends the grab through PuttingDownItem.
                    if (!HasRequiredInput(currentClient, false))
                    {
                        newState = eState.PuttingDownItem;
                    }
                    else
                    {
                        // With no stick input the grab point and speed stay as they are, but the
                        // hands are still re-posed.
                        if (GetLeftStick(out float horizontal, out float vertical))
                        {
                            // The input is added to currentSpeed on every frame the stick is held,
                            // and UpdateRope turns that speed into swing.
                            currentInput = horizontal * force;
                            currentSpeed += currentInput;
                            if (grabbingRope)
                            {
                                var pos = line.GetPosition(grabIndex) + ropePivot.position;
                                // Mid-rope, the target x is the pivot x pushed by armRange times
                                // the input, clamped to the character's x if it would pass the
                                // character on the side away from the rope: rope at x 0, character
                                // at x -1, input -3 and armRange 0.5 give -1.5, which becomes -1.
                                pos.x = ropePivot.position.x + armRange * currentInput;
                                float ropeX = ropePivot.position.x;
                                float myX = currentClient.WorldPosition.x;
                                if ((ropeX > myX && pos.x < myX) || (ropeX < myX && pos.x > myX))
                                    pos.x = myX;
                                
                                grabPoint = Vector3.MoveTowards(grabPoint, pos, armSpeed * deltaTime);
                            }
                            else
                            {
                                // Carrying the end, the target is half a metre in front of the
                                // character at shoulder height, kept within a sphere of radius
                                // ropeLength around the pivot.
                                var myTransform = currentClient.transform;
                                var pos = myTransform.position + myTransform.forward * .5f;
                                pos.y += shoulderHeight;
                                var dist = pos - ropePivot.position;
                                float ropeMaxLength = ropeLength + .5f;
                                // Within ropeLength plus half a metre the character may move
                                // freely; a target between ropeLength and that margin is pulled
                                // back onto the sphere.
                                if (dist.sqrMagnitude < ropeMaxLength * ropeMaxLength)
                                {
                                    if (dist.sqrMagnitude > ropeLength * ropeLength)
                                    {
                                        grabPoint = ropePivot.position + dist.normalized * ropeLength;
                                    }
                                    else
                                    {
                                        grabPoint = pos;
                                    }

                                    lockMovement = false;
                                }
                                else
                                {
                                    // Beyond the margin, movement is locked only while the stick
                                    // points away from the pivot on the character's side: standing
                                    // right of the pivot, a positive horizontal input locks and a
                                    // negative one frees it.
                                    grabPoint = ropePivot.position + dist.normalized * ropeLength;
                                    lockMovement = Mathf.Sign(horizontal) == Mathf.Sign(myTransform.position.x - ropePivot.position.x);
                                }
                            }
                        }
                        UpdateHandsIK();
                    }
                    break;
                }

                case eState.PuttingDownItem:
                {
                    newState = eState.Finish;
                    break;
                }

                // Clearing the client here stops Idle from starting a new reach until a client is
                // set again.
                case eState.Finish:
                {
                    currentClient = null;
                    newState = eState.Idle;
                    break;
                }
            }

            if (newState != eState.None)
            {
                currentState = newState;
                stateTimer = 0;
            }
            else
            {
                stateTimer += deltaTime;
            }
        }


        /// <summary>
        /// Places both hands on grabPoint, 0.1 to each side along the character's right axis, at
        /// full IK weight, rotated 90 degrees about the character's left axis. Needs bipedIKManager
        /// set in ReachingForItem.
        /// </summary>
        private void UpdateHandsIK()
        {
            var myTransform = currentClient.transform;
            Quaternion rotation = Quaternion.AngleAxis(90, -myTransform.right);
            var offset = myTransform.right * .1f;
            Vector3 handR = grabPoint + offset;
            Quaternion targetRotationRight = rotation* Quaternion.LookRotation(myTransform.forward, myTransform.right);
            bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.RightHand, 1, handR, targetRotationRight, gameObject);
            
            Vector3 handL = grabPoint - offset;
            Quaternion targetRotationLeft = rotation*Quaternion.LookRotation(myTransform.forward, -myTransform.right);
            bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.LeftHand, 1, handL, targetRotationLeft, gameObject);
        }


        /// <summary>
        /// Rebuilds every vertex as an offset from ropePivot: it advances the swing spring and
        /// finds the floor, then lays vertices out as a bent line to the hands when grounded and
        /// held, a straight drop clamped to the floor when grounded and not held, or a hanging line
        /// shifted by the hands or the swing when the floor is out of reach.
        /// </summary>
        private void UpdateRope(float deltaTime)
        {
            Vector3 point = Vector3.zero;
            int boneCount = (int) (ropeLength/maxBoneDistance) + 1;
            line.positionCount = boneCount;
            float weightUsingTool = 1 - Mathf.Clamp01(grabIndex/ (float)boneCount);
            float horizontal = grabPoint.x;
            horizontal -= ropePivot.position.x;
            float vertical = grabPoint.y;
            vertical -= ropePivot.position.y;

            // Damped spring: the angle pulls speed back, speedConservation bleeds it, and the
            // angle integrates it. Only currentSpeed reaches the vertices, through the
            // free-hanging swing.
            currentSpeed -= currentAngle * pullBackForce;
            currentSpeed *= speedConservation;
            currentAngle += currentSpeed * deltaTime;

            float floorY = float.NegativeInfinity;
            float floorOffset = .0f;
            if (ropeAttachment)
            {
                // The floor is looked for straight below the pivot within 100 units; without a hit
                // floorY stays negative infinity, so every floor clamp below has no effect.
                if (Physics.Raycast(ropePivot.position, Vector3.down, out RaycastHit _hit, 100, ground))
                {
                    floorY = _hit.point.y;
                }

                // floorOffset is how far the attachment sits above the bounding zone's point
                // nearest the floor hit, so the last vertex can rest that much above the floor.
                floorOffset = ropeAttachment.position.y - boundingZone.GetClosestPoint(_hit.point).y;
            }

            var floorDistance = floorY - ropePivot.position.y;
            // reachCount is how many vertices fit above the floor: floor 6 below the pivot,
            // ropeLength 8 and 17 vertices give (int)(17 * 6 / 8) = 12. The rope reaches the
            // ground when this is below the vertex count, that is when the floor is nearer than
            // the rope length.
            int reachCount = (int) (boneCount * -floorDistance / ropeLength);

            reachesGround = !float.IsNegativeInfinity(floorY) && reachCount < boneCount;

            // Pivot-to-hands distance in the x-y plane; z plays no part in the layout.
            float distanceToThePlayer = Mathf.Sqrt(horizontal * horizontal + vertical * vertical);

            // 0.5 with the hands level with the pivot and 1 at a full rope length below; hands 4
            // below with ropeLength 8 give 0.75. It places a bend point, moveMainTarget, between
            // pivot and hands: a slack rope pushes the bend lower, and as closeness nears 1 the
            // cube settles it at the scaled hand position.
            float influenceOfMovedTarget = 1 - (0.5f * vertical / ropeLength + 0.5f);
            float closeness = distanceToThePlayer /ropeLength;
            Vector2 moveMainTarget = new Vector2(horizontal * influenceOfMovedTarget,
                Mathf.Lerp(vertical - (ropeLength - distanceToThePlayer)*influenceOfMovedTarget, vertical *influenceOfMovedTarget,closeness * closeness * closeness));
            
            
            int grabIndexAboveGround = (int) (grabIndex * influenceOfMovedTarget);
            // Stays 0 until the hands are 90% of ropeLength away and reaches 1 at full length;
            // closeness 0.95 gives 0.5. As it rises, the bend index moves from the scaled
            // grabIndex to grabIndex itself and the bend x to the hand x, so a taut rope becomes a
            // straight line.
            var getToGroundWeight = Mathf.Clamp01(closeness * 10 - 9);
            var grabIndexCombined =(int) Mathf.Lerp(grabIndexAboveGround, grabIndex, getToGroundWeight);
            
            float horizontalMix = Mathf.Lerp(moveMainTarget.x, horizontal, getToGroundWeight);
            // Taking the lower of hand height and bend height keeps the bend from sitting above
            // the hands.
            float rayWeight = Mathf.Min(vertical, moveMainTarget.y);
            // point is reused across vertices and starts with x and z at 0. No branch sets z, and
            // the grounded non-held branch keeps the previous vertex's x, so vertices below the
            // hands hang straight under them.
            point = Vector3.up;
            for (int i = 0; i < boneCount; i++)
            {
                float rayWeightMn = 1f - i / (float)boneCount;
                // Vertices from the pivot down to the held one follow the hands, but only while
                // UsingItem.
                bool isUsingTool = currentState == eState.UsingItem && i <= grabIndex;

                if (reachesGround)
                {
                    if (isUsingTool)
                    {
                        if (i <= grabIndexCombined)
                        {
                            //Move the main target, creating a triangle shape
                            float weightMovedTarget = i/(float)grabIndexCombined;
                            // With getToGroundWeight 0, y follows 1 - (1 - w) squared, an ease-out
                            // sag from pivot to bend; at weight 1 both weights reduce to w, a
                            // straight line.
                            float weightMovedTarget2 = (weightMovedTarget - 1) * (1 - getToGroundWeight) + 1;
                            float weightTarget3 = 1 - (1 - weightMovedTarget) * (1 - (weightMovedTarget2 - getToGroundWeight));
                            point.x = Mathf.Lerp(0, horizontalMix, weightMovedTarget);
                            point.y = Mathf.Lerp(0, rayWeight , weightTarget3);
                        }
                        else
                        {
                            //Flatten the rope until we reach the grab hand by lerping to the target
                            float flatten = (i - grabIndexCombined)/(float)(grabIndex - grabIndexCombined);
                            // From bend to hands, y eases in as flatten squared when slack and
                            // linearly when taut, while x moves linearly to the hand x.
                            float lerpPower = (flatten - 1) * (1-  getToGroundWeight) + 1;
                            float weightTarget2 =flatten * lerpPower;
                            point.x = Mathf.Lerp(horizontalMix, horizontal,flatten );
                            point.y = Mathf.Lerp(rayWeight, vertical, weightTarget2);
                        }

                        //Respect the floor
                        if (point.y < floorDistance)
                        {
                            point.y = floorDistance
                                      ;
                        }
                    }
                    else
                    {
                        // The last vertex stops floorOffset above the floor, leaving room for the
                        // attachment; other vertices drop by maxBoneDistance each and lie on the
                        // floor once they pass it.
                        if (i == boneCount - 1){ 
                            point.y = -ropeLength;
                            if (point.y < floorDistance + floorOffset)
                            {
                                point.y = floorDistance + floorOffset;
                            }
                        }
                        else
                        {
                            point.y = -i * maxBoneDistance;
                            if (point.y <floorDistance )
                            {
                                point.y = floorDistance;
                            }
                        }
                    }
                }
                else //When free hanging
                {
                    if (i == boneCount - 1){ 
                        point.y = - ropeLength;
                        if (point.y < floorDistance + floorOffset)
                        {
                            point.y = floorDistance + floorOffset;
                        }
                    }
                    
                    else
                    {
                        point.y = -(i * maxBoneDistance);
                        if (point.y < floorDistance)
                        {
                            point.y = floorDistance;
                        }
                    }
                
                    // Free-hanging vertices start centred under the pivot each frame before their
                    // sideways offset is chosen.
                    float pos = point.x = 0;
                
                    if (isUsingTool)
                    {
                        // This reduces to i / grabIndex: with grabIndex 8, vertex 4 sits halfway
                        // between the pivot's x and the hand's x. Vertices below the hands take
                        // the swing branch instead.
                        float weightTarget = 1 -  Mathf.Clamp01((rayWeightMn - weightUsingTool) / (1 - weightUsingTool));
                        pos = Mathf.Lerp(0,horizontal, weightTarget);
                    }
                    else
                    {
                        // The swing offset grows with (i / boneCount) squared, so the bottom moves
                        // most, and each vertex eases from last frame's x by catchUpSpeed *
                        // deltaTime, which Mathf.Lerp clamps to at most 1.
                        float speedAngle = (currentSpeed * speedInfluence  * (1-rayWeightMn)* (1-rayWeightMn));
                        pos =  Mathf.Lerp(line.GetPosition(i).x, speedAngle, catchUpSpeed * deltaTime);
                    }
                
                    // A sphere half a vertex spacing wide is cast sideways across the full offset;
                    // on a ground-layer hit the offset is cut to the hit distance, so the vertex
                    // stops at the wall.
                    if (Physics.SphereCast(point + ropePivot.position, maxBoneDistance * 0.5f,
                            Vector3.right * pos, out RaycastHit hit, Mathf.Abs(pos), ground))
                    {
                        pos = hit.distance * Mathf.Sign(pos);
                    }
                    
                
                    point.x = pos;
                    // Lifting by x squared over ropeLength approximates the swing arc: an offset
                    // of 2 with ropeLength 8 raises the vertex by 0.5.
                    point.y += (point.x*point.x)/ropeLength;
                }

                line.SetPosition(i, point);

                // The attachment follows the last vertex; ReachingForItem reads its position to
                // decide whether the end is within reach.
                if (i == boneCount - 1 && ropeAttachment)
                {
                    ropeAttachment.position = ropePivot.position + point;
                }
            }

            
            
        }
        
        
        #endregion



        #region PROTECTED METHODS ---------------------

        /// <summary>
        /// Both controls are always queried, since |= does not short-circuit, so both out values
        /// get assigned; the stick counts as moved when either reported and the summed absolute
        /// axes exceed 0.01.
        /// </summary>
        protected bool GetLeftStick(out float horizontalInput, out float verticalInput)
        {
            bool found = false;
            found |= AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out horizontalInput, InputControllerSomerville.eTrigger.OnHeld);
            found |= AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out verticalInput, InputControllerSomerville.eTrigger.OnHeld);
            return found && Mathf.Abs(horizontalInput) + Mathf.Abs(verticalInput) > 0.01f;
        }
        
        #endregion

        #region Private fields

        private eState currentState = eState.Idle;

        private float stateTimer;

        /// <summary>
        /// Swing state integrated in UpdateRope; stick input adds to currentSpeed in UsingItem.
        /// </summary>
        private float currentSpeed;
        private float currentAngle;
        private float currentInput;
        
        /// <summary>
        /// grabIndex is the vertex the hands hold and grabPoint its world position; UpdateState
        /// sets both, and UpdateRope and UpdateHandsIK read them.
        /// </summary>
        private int grabIndex;
        private Vector3 grabPoint;
        private const float shoulderHeight = 1.5f;
        private const float shoulderWidth = 0.5f;
        
        private BipedIKManager bipedIKManager;

        /// <summary>
        /// grabbingRope is true when gripping mid-rope and false when holding the end;
        /// reachesGround comes from the previous UpdateRope; lockMovement feeds IsActionAllowed.
        /// </summary>
        private bool grabbingRope;
        private bool reachesGround;
        private bool lockMovement;
        #endregion
    }
}
