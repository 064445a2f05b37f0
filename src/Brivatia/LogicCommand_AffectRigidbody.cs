/*
 * Logic action that, in one call, makes a list of referenced rigidbodies kinematic or
 * non-kinematic, may push the non-kinematic ones, and then may turn their gravity on or off. Each
 * list entry is resolved to a Rigidbody through
 * ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId. Null entries are skipped, and
 * entries that fail to resolve only post an editor error. The gravity pass resolves every entry
 * again rather than reusing the first pass. DoneExecuting returns true on every path, so the
 * command never waits.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_AffectRigidbody : LogicCommand_Action
	{
		public enum KineMode
		{
			SetKinematic,
			SetNonKinematic,
		}

		public enum GMode
		{
			DoNotChangeGravity,
			EnableGravity,
			DisableGravity,
		}

		public enum eEntityForceStyle
		{
			ApplyForceInDirectionEntityFacing,
			ApplyForceInDirectionToTarget,
		}

		public Object[] rigidbodies;
		public KineMode mode;
		[ConditionalHide("mode", (int) KineMode.SetNonKinematic)] public bool addForceFromEntity;
		/// <summary>
		/// Without addForceFromEntity this vector is the impulse itself. With it, the vector is
		/// first rotated, either by the entity's facing or by the direction from the entity to each
		/// body.
		/// </summary>
		[ConditionalHide("mode", (int) KineMode.SetNonKinematic)] public Vector3 addForce = Vector3.zero;//in global space!
		/// <summary>
		/// Local offset on the entity. It is rotated by the entity's world rotation and added to
		/// its position to give the world point where force is applied.
		/// </summary>
		[ConditionalHide("addForceFromEntity")] public Vector3 offsetOnEntity = Vector3.zero;
        [ConditionalHide("addForceFromEntity")] public Object entity;
        [ConditionalHide("addForceFromEntity")] public eEntityForceStyle style = eEntityForceStyle.ApplyForceInDirectionToTarget;
        public GMode gravitySetting;


        public override bool DoneExecuting()
        {
            int numRigidbodies = rigidbodies.Length;
            // Holds the resolved body for each list index; slots stay null for skipped or
            // unresolved entries.
            Rigidbody[] rbArray = new Rigidbody[numRigidbodies];

            switch (mode)
            {
                case KineMode.SetKinematic:
                    for (int i = 0; i < numRigidbodies; i++)
                    {
                        if (rigidbodies[i] == null)
                        {
                            continue;
                        }

                        rbArray[i] = rigidbodies[i].ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Rigidbody>();

                        if (!rbArray[i])
                        {
                            LinearGameplayLogic.PostErrorInEditorOnly($"AffectRigidBody SetKinematic - rigidbody not found");
                            continue;
                        }

                        rbArray[i].isKinematic = true;
                    }
                    break;
                case KineMode.SetNonKinematic:
                    {
                        EntityBase targetEntity = null;
                        Vector3 forceGlobalOffset = Vector3.zero;
                        Vector3 worldspaceForce = addForce; //since we are dealing with forces in physics, these are in worldspace
                        if (addForceFromEntity)
						{
							// The entity is resolved once, before the loop, because every body
							// shares the same application point.
							targetEntity = entity.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>();

							if (targetEntity)
							{
								// Example: an entity at (5,0,0) turned 90° about Y, with
								// offsetOnEntity (1,0,0), gives the point (5,0,-1).
								forceGlobalOffset = (targetEntity.WorldRotation * offsetOnEntity) + targetEntity.WorldPosition;
							}
							else
							{
								LinearGameplayLogic.PostErrorInEditorOnly($"AffectRigidBody addForceFromEntity - Cannot apply force entity not found");
								// A missing entity ends the command before any body is touched, so
								// nothing becomes non-kinematic and the gravity setting is not
								// applied either.
								return true;
							}
						}
						
						for (int i = 0; i < numRigidbodies; i++)
						{
							if (rigidbodies[i] == null)
							{
								continue;
							}

							rbArray[i] = rigidbodies[i].ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Rigidbody>();

							if (!rbArray[i])
							{
								LinearGameplayLogic.PostErrorInEditorOnly($"AffectRigidBody SetNonKinematic - rigidbody not found");
								continue;
							}

							// Kinematic is cleared before any force is added, because Unity does
							// not move kinematic bodies with forces.
							rbArray[i].isKinematic = false;

						    if (addForceFromEntity)
						    {
						        if (style == eEntityForceStyle.ApplyForceInDirectionEntityFacing)
						        {
						            // Facing style treats addForce as local to the entity, so
						            // (0,0,10) becomes 10 units along the entity's forward.
						            worldspaceForce = (targetEntity.WorldRotation * addForce);
						        }
						        else
						        {
						            // Target style expresses addForce in a frame whose forward
						            // points from the entity to this body, so its z part pushes
						            // away from the entity. Example: body at (3,0,0), entity at
						            // the origin, addForce (0,0,10) gives (10,0,0).
						            Vector3 dirToCenter = (rbArray[i].position - targetEntity.WorldPosition).normalized;
						            worldspaceForce = Quaternion.FromToRotation(Vector3.forward, dirToCenter) * addForce;
						        }
						        // Force is applied at the shared entity point with the default
						        // force mode, so a point away from the centre of mass also adds
						        // torque.
						        rbArray[i].AddForceAtPosition(worldspaceForce, forceGlobalOffset);
						    }
						    else
						    {
						        // Without an entity, the raw world-space addForce is an instant
						        // impulse at the centre of mass.
						        rbArray[i].AddForce(addForce, ForceMode.Impulse);
						    }
						}
					}
					break;
			}
            // Runs after the kinematic pass whenever that pass completes; DoNotChangeGravity
            // leaves useGravity as it was.
            switch (gravitySetting)
            {
                case GMode.DoNotChangeGravity:
                    break;

                case GMode.EnableGravity:

                    for (int i = 0; i < numRigidbodies; i++)
                    {
                        if (rigidbodies[i] == null)
                        {
                            continue;
                        }

                        rbArray[i] = rigidbodies[i].ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Rigidbody>();

                        if (!rbArray[i])
                        {
                            LinearGameplayLogic.PostErrorInEditorOnly($"AffectRigidBody SetKinematic - rigidbody not found");
                            continue;
                        }

                        rbArray[i].useGravity = true;
                    }
                    break;

                case GMode.DisableGravity:

                    for (int i = 0; i < numRigidbodies; i++)
                    {
                        if (rigidbodies[i] == null)
                        {
                            continue;
                        }

                        rbArray[i] = rigidbodies[i].ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Rigidbody>();

                        if (!rbArray[i])
                        {
                            LinearGameplayLogic.PostErrorInEditorOnly($"AffectRigidBody SetKinematic - rigidbody not found");
                            continue;
                        }

                        rbArray[i].useGravity = false;
                    }
                    break;
            }


            return true;
		}
	}
}
