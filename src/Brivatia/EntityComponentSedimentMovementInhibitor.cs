/*
 * Switches off collision between the owner's character controller and a frozen sediment puddle
 * while the character overlaps frozen triangles, and switches it back on when it no longer does.
 * Puddle state-change events turn inhibition on after a bounds test and a capsule cast; each
 * update while inhibited re-checks the nearest puddle and clears it when nothing frozen remains.
 * Only one ignored collider is tracked at a time. Reset, teleport and destruction all restore
 * collision.
 */
using UnityEngine;
using Brivatia;

namespace brivatia
{
    public class EntityComponentSedimentMovementInhibitor : EntityComponent
    {
        /// <summary>
        /// True while a puddle collider is being ignored by the owner's controller.
        /// </summary>
        public bool shouldMovementBeInhibited { get; private set; }
        [Min(0)]
        public float capsuleCastHeightMultipier = 1;
        public float capsuleCastRadiusMultiplier = 1;

        /// <summary>
        /// Kept so the exact collider pair ignored by SetInhibited can be restored later.
        /// </summary>
        private MeshCollider ignoredPuddleCollider;

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            // The event is static, so the handler is removed in OnOwnerDestroyed.
            EnvironmentalSedimentSystem.sedimentPuddleStateChanged += OnSedimentPuddleStateChanged;
        }
        
        public override void OnOwnerDestroyed()
        {
            EnvironmentalSedimentSystem.sedimentPuddleStateChanged -= OnSedimentPuddleStateChanged;
            // Restores collision with any ignored puddle before the owner goes away.
            SetUninhibited();
            
            base.OnOwnerDestroyed();
        }

        /// <summary>
        /// While already inhibited, further calls are ignored, so the first puddle collider stays
        /// the one tracked.
        /// </summary>
        private void SetInhibited(MeshCollider colliderToIgnore)
        {
            if (!shouldMovementBeInhibited)
            {
                Physics.IgnoreCollision(colliderToIgnore, owner.unityCharacterController, true);
                shouldMovementBeInhibited = true;
                ignoredPuddleCollider = colliderToIgnore;
            }
        }

        private void SetUninhibited()
        {
            if (shouldMovementBeInhibited)
            {
                Physics.IgnoreCollision(ignoredPuddleCollider, owner.unityCharacterController, false);
                shouldMovementBeInhibited = false;
                ignoredPuddleCollider = null;
            }
        }

        private SedimentPuddle.CapsulecastInput GetCapsuleCastInput()
        {
            CharacterController characterController = owner.unityCharacterController;

            // Segment length is the scaled height minus twice the scaled radius, floored at 0:
            // height 2, radius 0.5 and both multipliers 1 give 1, placing the endpoints 0.5 above
            // and below the controller centre.
            float segmentHeight = Mathf.Max(characterController.height * capsuleCastHeightMultipier - characterController.radius * 2 * capsuleCastRadiusMultiplier, 0);
            
            Vector3 up = Vector3.up * segmentHeight * 0.5f;
            return new SedimentPuddle.CapsulecastInput
            {
                capsuleLineStart = characterController.transform.TransformPoint(characterController.center - up),
                capsuleLineEnd = characterController.transform.TransformPoint(characterController.center + up),
                radius = characterController.radius,
            };
        }
        
        /// <summary>
        /// The cheap bounds test runs first; the capsule cast then inhibits when this event froze
        /// nodes and the capsule touches frozen triangles, and uninhibits when it touches none; a
        /// failed cast changes nothing.
        /// </summary>
        private void OnSedimentPuddleStateChanged(SedimentPuddle.StateChangedEventInfo stateChangedEvent)
        {
            CharacterController characterController = owner.unityCharacterController;
            if (characterController == null)
            {
                return;
            }
            if (!stateChangedEvent.puddle.inhibitsMovementWhenFrozen)
            {
                return;
            }
            
            //check that the puddle bounds overlap this characters bounds.
            if (stateChangedEvent.puddle.worldBounds.Intersects(characterController.bounds))
            {
                MeshCollider colliderToIgnore = stateChangedEvent.puddle.collider;
                SedimentPuddle.CapsulecastInput input = GetCapsuleCastInput();
                SedimentPuddle.CapsulecastResult capsuleCastResult = default;
                if (stateChangedEvent.puddle.CapsulecastSync(input, ref capsuleCastResult))
                {
                    if (stateChangedEvent.nodesFrozen > 0 && capsuleCastResult.frozenTriangles > 0)
                    {
                        SetInhibited(colliderToIgnore);
                        return;
                    }
                    else
                    {
                        if (capsuleCastResult.frozenTriangles <= 0)
                        {
                            //when the character is no longer intersecting 
                            SetUninhibited();
                            return;
                        }
                    }                
                }
            }
        }

        public override void OnReset()
        {
            base.OnReset();
            // The ignored collision pair is restored and the flag cleared.
            SetUninhibited();
        }

        public override void OnDebugUpdate(float elapsed)
        {
            base.OnDebugUpdate(elapsed);
            
            if (GetOwner().disableEntityUpdate)
            {
                // Only the flag is cleared here while entity updates are disabled; the stored
                // collider and collision pair are not changed.
                shouldMovementBeInhibited = false;
            }
        }

        public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
        {
            base.OnOwnerTeleported(isNavLinkTeleport);
            // Collision is restored on every teleport, since the character may no longer be inside
            // the puddle.
            SetUninhibited();
        }

        public override void DoEditorOnlyDebugRender()
        {
            base.DoEditorOnlyDebugRender();
            
            if (!HelperEditorSettings.DebugShowEntityDebug)
            {
                return;
            }
            
            CharacterController characterController = owner.unityCharacterController;
            
            if (characterController == null)
            {
                return;
            }
            
            // Same segment maths as GetCapsuleCastInput, drawn as a magenta sphere cast along the
            // capsule's axis.
            float segmentHeight = Mathf.Max(characterController.height * capsuleCastHeightMultipier - characterController.radius * 2 * capsuleCastRadiusMultiplier, 0);
            Vector3 up = Vector3.up * segmentHeight * 0.5f;
            Vector3 start = transform.TransformPoint(characterController.center - up);
            Vector3 end = transform.TransformPoint(characterController.center + up);
            DebugManager.DrawSphereCast(start, (end - start).normalized, owner.unityCharacterController.radius * capsuleCastRadiusMultiplier, segmentHeight, Color.magenta * 0.25f, Vector3.zero, false);
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            CharacterController characterController = owner.unityCharacterController;
            if (characterController == null)
            {
                return;
            }
            
            // The re-check runs only while inhibited; inhibition itself is switched on from puddle
            // events.
            if (shouldMovementBeInhibited)
            {
                //find the closest node
                SedimentPuddle.ClosestNodeQueryResult closestNodeQueryResult = default;

                // Searches for a puddle node within the controller's height plus radius of its
                // centre.
                if (EnvironmentalSedimentSystem.GetClosestPuddleNode(new SedimentPuddle.ClosestNodeQueryInput
                {
                    queryPosition = characterController.transform.TransformPoint(characterController.center),
                    queryRange = characterController.height + characterController.radius,
                    filter = SedimentPuddle.ClosestNodeQueryFilter.All
                }, ref closestNodeQueryResult))
                {
                    //check with a capsulecast to see if it is still inside any frozen triangles
                    SedimentPuddle.CapsulecastInput input = GetCapsuleCastInput();
                    SedimentPuddle.CapsulecastResult capsuleCastResult = default;
                    if (closestNodeQueryResult.puddle.CapsulecastSync(input, ref capsuleCastResult))
                    {
                        // Collision returns once the capsule no longer touches any frozen
                        // triangle.
                        if (capsuleCastResult.frozenTriangles <= 0)
                        {
                            SetUninhibited();
                        }
                    }
                    else
                    {
                        //not intersecting with any chunks
                        SetUninhibited();
                    }
                }
                else
                {
                    // With no puddle node in range there is nothing to pass through, so collision
                    // is restored.
                    SetUninhibited();
                }
            }
        }
    }
}
