/*
 * Spawns a character's animated model under the entity at spawn time, configures its Animator,
 * adds a default CharacterController, and keeps the entity's position tracker parented to moving
 * geometry. OnSpawned must run first, because it creates SpawnedAnimatorInstance and records
 * originalParent, and the visibility, debug-visual and reparenting code later depends on both.
 * Each stage-A update runs UpdateReparenting. That method moves the tracker under a
 * "reparenting_zone" shape's parent while the tracker stands inside the shape, and restores
 * originalParent when it leaves. A teleport drops any such reparenting, and visibility changes
 * switch the spawned model's renderers off and back on.
 */
using brivatia.ai;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/EntityAnimated")]
    public class EntityAnimated : EntityBase
    {
        /// <summary>
        /// Prefab the model is cloned from. When it is unset, OnSpawned spawns nothing and
        /// SpawnedAnimatorInstance stays unset.
        /// </summary>
        [UnityEngine.HeaderAttribute("Fill in the fbx prefab here to create at run time")]
        public Animator spawnFromFbxPrefab;
        public Avatar avatarPrefab;
        public RuntimeAnimatorController runtimeAnimatorController;
        [UnityEngine.HeaderAttribute("Optional geo to show when debugging movement etc")]
        public GameObject debugVisualsParent = null;
        /// <summary>
        /// Flipped by ToggleDebugVisuals. It starts false, so the first toggle shows the debug
        /// geometry.
        /// </summary>
        private bool debugVisualsWanted = false;
        /// <summary>
        /// When set, the spawned model is moved under this transform after it has first been zeroed
        /// under the entity.
        /// </summary>
        [UnityEngine.SpaceAttribute]
        public Transform optionalSpawnedFbxParent;
        /// <summary>
        /// Passed negated as worldPositionStays. True keeps the zeroed local pose under
        /// optionalSpawnedFbxParent; false keeps the world pose the model had under the entity.
        /// </summary>
        public bool modifyWorldPos;
        public bool applyRootMotion = false;

        public AnimatorUpdateMode animatorUpdateMode = AnimatorUpdateMode.Normal;

        [UnityEngine.HeaderAttribute("Do we want to override runtime animator values?")]
        public AnimatorSetup optionalAnimatorSetup;

        /// <summary>
        /// Looked up again on every UpdateReparenting call. While it reports IsAttached, this
        /// entity's own zone logic neither reparents nor restores it.
        /// </summary>
        EntityComponentAttachEntity attachedEntityComponent;
        /// <summary>
        /// Renderers switched off while the entity is not visible, kept so that exactly those are
        /// switched back on. It is null when nothing is hidden.
        /// </summary>
        Renderer[] renderersHidden = null;

        public Animator SpawnedAnimatorInstance { get; set; }
        public Animator OriginalAnimatorInstance { get; set; }
        public StateDrivenCharacterBase SpawnedStateDrivenBase { get; set; }

        public bool disableCharacterController = false;

        /// <summary>
        /// hasBeenReparented, newParentShape and originalParent change together. While the flag is
        /// true, the tracker sits under newParentShape's parent, and originalParent is where it
        /// returns.
        /// </summary>
        bool hasBeenReparented = false;
        ShapePrimitive newParentShape = null;
        Transform originalParent = null;

        /// <summary>
        /// Reads skinned meshes from the source prefab rather than from a spawned instance, so it
        /// works before OnSpawned. The list is empty when no prefab is set.
        /// </summary>
        public override System.Collections.Generic.List<UnityEngine.SkinnedMeshRenderer> GetRuntimeSkinnedMeshesForEditorVisualisation()
        {
            System.Collections.Generic.List<UnityEngine.SkinnedMeshRenderer> skinnedMeshList = new System.Collections.Generic.List<UnityEngine.SkinnedMeshRenderer>();

            if (spawnFromFbxPrefab) // Add fbx
            {
                skinnedMeshList.AddRange(spawnFromFbxPrefab.GetComponentsInChildren<UnityEngine.SkinnedMeshRenderer>());
            }

            return skinnedMeshList;
        }

        public override void OnSpawned(bool wantHidden)
        {
            // (, 20/08/2021) Hard checks against hidden errors that cause a lot of frustration in the long run
            if (rigidBody != null)
            {
                DebugManager.PostDebugMessageDialog("Rigidbody", $"{name} has a rigidbody component! Needs removing.", "ok", null);
            }

            if (spawnFromFbxPrefab) // Add fbx
            {
                SpawnedAnimatorInstance = Object.Instantiate<Animator>(spawnFromFbxPrefab);
                SpawnedAnimatorInstance.name = spawnFromFbxPrefab.name;

                // The model is parented to the entity and given an identity local transform first,
                // so it sits exactly on the entity before any optional reparenting.
                SpawnedAnimatorInstance.transform.SetParent(transform);
                SpawnedAnimatorInstance.transform.localPosition = Vector3.zero;
                SpawnedAnimatorInstance.transform.localRotation = Quaternion.identity;
                SpawnedAnimatorInstance.transform.localScale = Vector3.one;

                SpawnedAnimatorInstance.avatar = avatarPrefab;
                SpawnedAnimatorInstance.runtimeAnimatorController = runtimeAnimatorController;

                SpawnedAnimatorInstance.applyRootMotion = applyRootMotion; // (, 15/07/2020) Set to false to update character controller using velocity only - animation instead drives the velocity
                SpawnedAnimatorInstance.updateMode = animatorUpdateMode; // (, 04/12/2020) Fix for character visibility failure due roots getting culled and then not animating with configuration (ie, move into arena; remain hibernated; view arena - nothing happens until reset animation manually)
                
                if (optionalSpawnedFbxParent)
                {
                    SpawnedAnimatorInstance.transform.SetParent(optionalSpawnedFbxParent, !modifyWorldPos);
                }

                // Points the first IK manager found in the entity's children at the new animator.
                EntityComponentIKManagerBase ikManager = GetComponentInChildren<EntityComponentIKManagerBase>();
                if (ikManager)
                {
                    ikManager.owningAnimator = SpawnedAnimatorInstance;
                }

                // GetComponentInChildren returns the instance's own Transform, and iterating a
                // Transform visits only its direct children. So each top-level child object of the
                // model is registered in disableWhenHidden.
                var allAnimatedTransforms = SpawnedAnimatorInstance.GetComponentInChildren<Transform>();

                foreach (Transform t in allAnimatedTransforms)
                {
                    disableWhenHidden.Add(t.gameObject);
                }

                SpawnedStateDrivenBase = GetComponentInChildren<StateDrivenCharacterBase>();
                // Records the tracker's current parent so reparenting can restore it later.
                originalParent = PositionTracker.parent;
            }

            // Overrides are applied only after the avatar and controller are assigned, and only
            // when a model was spawned.
            if (optionalAnimatorSetup && SpawnedAnimatorInstance)
            {
                optionalAnimatorSetup.OnUpdateAnimator(SpawnedAnimatorInstance);
            }


            base.OnSpawned(wantHidden);

            // ALWAYS add a character controller (, 06/03/2021 Necessary for platform colliders so we can move about animated platforms!
            if (unityCharacterController == null && disableCharacterController == false)
            {
                unityCharacterController = this.gameObject.AddComponent<CharacterController>();
                unityCharacterController.slopeLimit = 40.0f;
                unityCharacterController.stepOffset = 0.3f;
                unityCharacterController.skinWidth = 0.01f;
                unityCharacterController.minMoveDistance = 0.0f;
                // The default capsule is 1.78 high and centred at 0.9, so it spans from 0.01 to
                // 1.79 above the entity's origin, with a 0.2 radius.
                unityCharacterController.center = new Vector3(0.0f, 0.9f, 0.0f);
                unityCharacterController.radius = 0.2f;
                unityCharacterController.height = 1.78f;


                // Called only for a newly added controller. The override below also resets the
                // simple mover once the controller exists.
                SetupCharacterControllerMode(true);
            }
            else
            {
                // When a controller already exists, the disable flag enables or disables it
                // instead of adding one. With no controller and the flag set, nothing is added.
                if (unityCharacterController)
                {
                    unityCharacterController.enabled = !disableCharacterController;
                }
            }

           
        }

        protected override void SetupCharacterControllerMode(bool ccModeWanted, bool addRigidBody = false)
        {
            // Base setup runs first, so the simple mover's OnReset sees the finished controller or
            // rigidbody configuration.
            base.SetupCharacterControllerMode(ccModeWanted, addRigidBody);

            // (, 11/09/2020) Reset platforming root after setting up (, ref OnSpawned for why rigidbody/cc setup wasnt finished prior to calling Reset in platformer)
            EntityComponentSimpleMover simpleMover = GetEntityComponent<EntityComponentSimpleMover>();
            if (simpleMover)
            {
                simpleMover.OnReset();
            }
        }

        public override void OnUpdateStageA(float elapsed)
        {
            // Skips reparenting and all base stage-A work while the entity awaits destruction or
            // the game is not ready.
            if (IsPendingDestruction())
            {
                return;
            }

            // (, 01/03/2021) ABORT game code if the game is not up and running yet (prefab,scene,save data,etc)
            if (!AppManagerSomerville.IsGameReady)
            {
                return;
            }

            // Reparenting is settled before the base update runs.
            UpdateReparenting(elapsed);
            base.OnUpdateStageA(elapsed);
        }

        public override void OnCameraPreRender()
        {
            base.OnCameraPreRender();
            if (SpawnedAnimatorInstance && HelperEditorSettings.DebugShowAnimationDebug)
            {
                bool hasLayerWeights = false;

                List<float> layerWeights = new List<float>();
                // Starts at layer 1, so the base layer's weight is never shown. Bars are drawn 2
                // units above the entity only if some layer has weight above zero; for example,
                // weights 0 and 0.4 on layers 1 and 2 draw two bars.
                for (int i = 1; i < SpawnedAnimatorInstance.layerCount; i++)
                {
                    float weight = SpawnedAnimatorInstance.GetLayerWeight(i);

                    if (weight > 0.0f)
                    {
                        hasLayerWeights = true;
                    }

                    layerWeights.Add(weight);
                }

                if (hasLayerWeights)
                {
                    DebugManager.Draw2dBarsAtWorldPosition(this.transform.position + new Vector3(0, 2.0f, 0), layerWeights);
                }
            }
        }

        public override void OnTeleport(Vector3 position, Quaternion rotation, bool updateRotation = true, bool isNavLinkTeleport = false)
        {
            base.OnTeleport(position, rotation, updateRotation, isNavLinkTeleport);

            // Runs after the base teleport, so the entity does not keep, at its new location, the
            // zone parent it had before.
            RemoveAnyReparenting();
        }


        public Transform OriginalParent { get { return originalParent; } }
        public override bool HasBeenReparented { get { return hasBeenReparented; } }
        public override Transform GetOriginalParent
        {
            get
            {
                // In the case of entity and a variety of entity components where parenting is pulled from multiple sources, we need to determine the correct source of truth for reparenting
                return HasBeenReparented ? originalParent : base.GetOriginalParent; // (, 26/01/2022) HACK fix to include hierarchy support
            }
        }

        /// <summary>
        /// Returns true when reparenting was active and has been cleared. The flag is cleared even
        /// when ReparentToOriginal leaves the parent alone because the entity is attached.
        /// </summary>
        public bool RemoveAnyReparenting()
        {
            if (hasBeenReparented)
            {
                ReparentToOriginal();
                hasBeenReparented = false;

                return true;
            }

            return false;
        }

        public virtual void UpdateReparenting(float elapsed)
        {
            attachedEntityComponent = GetEntityComponent<EntityComponentAttachEntity>();

            bool isInsideNewParent = false;
            if (hasBeenReparented)
            {
                // Leaving the shape, or the shape being disabled, restores the original parent
                // before the zone check below. This lets the same update enter another zone.
                isInsideNewParent = newParentShape.enabled && newParentShape.IsInside(PositionTracker.position, false);

                if (!isInsideNewParent)
                {
                    hasBeenReparented = false;
                    newParentShape = null;
                    ReparentToOriginal();
                }
            }

            ShapePrimitive newShape;

            // Only reached when not already reparented. ShapeManager supplies the zone shape that
            // contains the tracker's position.
            if (hasBeenReparented == false && ShapeManager.IsInside("reparenting_zone", PositionTracker.position, out newShape))
            {
                if ((attachedEntityComponent == null) || !attachedEntityComponent.IsAttached)
                {
                    // The parent is captured at the moment of entry, so leaving returns the
                    // tracker to whatever parent it had just before.
                    originalParent = PositionTracker.transform.parent;
                    hasBeenReparented = true;
                    newParentShape = newShape;

                    // This only posts a warning; the reparent below still happens.
                    if (newShape.transform.parent.lossyScale != Vector3.one)
                    {
                        DebugManager.PostDebugMessageDialog("Reparenting Issue",
                            $"Parenting Entity to scaled item is not allowed! {name} -> {newShape.transform.parent.name}", "OK", null);
                    }

                    

                    // worldPositionStays is true, so the tracker keeps its world pose as it
                    // becomes a child of the zone's parent.
                    PositionTracker.transform.SetParent(newShape.transform.parent, true);
                }
                else if (attachedEntityComponent)
                {
                    // An attached entity stays under its attachment and copies the parent entity's
                    // originalParent as its own.
                    originalParent = attachedEntityComponent.parentEntityAnimated.originalParent;
                }
            }
        }

        public void ReparentToOriginal()
        {
            // Attached entities are left under their attachment. Otherwise the tracker returns to
            // originalParent and keeps its world pose.
            if ((attachedEntityComponent == null) || !attachedEntityComponent.IsAttached)
            {
                PositionTracker.transform.SetParent(originalParent, true);
            }
        }

        public override void UpdateVisibilty()
        {
            if (!SpawnedAnimatorInstance)
            {
                return;
            }

            // Hiding collects the renderers under the model and disables them; a hidden entity
            // re-collects them on every call. Becoming visible re-enables the stored renderers and
            // drops the array. Being visible with nothing stored does no renderer work.
            bool isVisible = IsVisible();
            bool doUpdate = false;

            if (isVisible && renderersHidden != null)
            {
                doUpdate = true;
            }
            else if (!isVisible)
            {
                renderersHidden = SpawnedAnimatorInstance.GetComponentsInChildren<Renderer>(false);
                doUpdate = true;
            }

            if (doUpdate)
            {
                for (int i = 0; i < renderersHidden.Length; i++)
                {
                    // Renderers destroyed since they were stored compare as null and are skipped.
                    if (renderersHidden[i])
                    {
                        renderersHidden[i].enabled = isVisible;
                    }
                }

                if (isVisible)
                {
                    renderersHidden = null;
                }
            }

            // Runs on every call that gets past the early return, whatever the visibility.
            UpdateRigidBodyStatus();
        }

        public void ToggleDebugVisuals()
        {
            debugVisualsWanted = !debugVisualsWanted;
            UpdateDebugVisuals(debugVisualsWanted);
        }

        private void UpdateDebugVisuals(bool showDebugVisuals)
        {
            if (!debugVisualsParent)
            {
                return;
            }

            // Showing the debug geometry deactivates the model's bone objects; hiding it
            // reactivates them.
            debugVisualsParent.EnsureActive(showDebugVisuals);

            // includeInactive is true, so bones deactivated by an earlier toggle are found again.
            Transform[] bones = SpawnedAnimatorInstance.GetComponentsInChildren<Transform>(true);

            // i = 1 skips the root bone, which isn't rendered.
            for (int i = 1; i < bones.Length; i++)
            {
                Utils.EnsureActive(bones[i].gameObject, !showDebugVisuals);
            }
        }

        public override void OnEntityAttached(bool attach, EntityBase child)
        {
            // Attachment notifications are forwarded only to the simple mover.
            EntityComponentSimpleMover entityComponentSimpleMover = GetEntityComponent<EntityComponentSimpleMover>();
            if (entityComponentSimpleMover)
            {
                entityComponentSimpleMover.OnEntityAttached(attach, child);
            }
        }
    }
}
