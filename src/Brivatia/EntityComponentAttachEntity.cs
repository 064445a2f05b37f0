/*
 * Attaches the owning entity as a child of a bone on another entity found by tag, blends it onto
 * that bone and keeps its animator in step with the parent's. It also stands the entity back up
 * when it is put down. Four named events drive OnAttachEventFired, OnDetachEventFired and their
 * instant variants. The normal variants may first fire animator triggers and register a message
 * target on the parent's AnimationEventListener, leaving the reparenting to AttachAnimEvent or
 * DetachAnimEvent. While attached, OnUpdate copies parameters, layer weights and clip time from
 * parent to child, and LateUpdate blends and then pins the child transform. The shared flags
 * isAttached, snapTransform, allowTriggers and spawnAttached decide which path each call takes.
 */
using Cinemachine;
using DG.Tweening;
using BrivatiaAnimation.Animation.Definitions;
using brivatia;
using SomervilleTypes;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/EntityComponent/EntityComponentAttachEntity")]
    public class EntityComponentAttachEntity : EntityComponent
    {
        /// <summary>
        /// Seconds for LateUpdate to blend the child from its world pose onto the bone. A negative
        /// value is raised to 0.001 at initialisation, while zero skips the blend and pins at once.
        /// </summary>
        public float lerpTime = 0.2f;
        /// <summary>
        /// When not empty, both the child and parent animators Play this state right after an
        /// attach that skips the trigger path.
        /// </summary>
        public string animStateNameWhenAttached = "";

        //var to set the parent to this entity
        [Header("Parent Entity")]
        [SerializeField]
        public AssetTagID characterTagID;
        /// <summary>
        /// Bone on the parent's BipedSkeletonRuntimeInstance that becomes the child's parent
        /// transform. If the lookup finds nothing, the attach fails with a warning.
        /// </summary>
        [Header("Parent bone to attach to")]
        public BipedSkeletonDefinition.eBone bone;
        /// <summary>
        /// When on, the child is blended to and pinned at localPosOffset and localRotOffset
        /// relative to the bone, instead of at the bone's own origin.
        /// </summary>
        public bool useOffset = false;
        [ConditionalHide("useOffset")]
        public Vector3 localPosOffset;
        [ConditionalHide("useOffset")]
        public Vector3 localRotEulerOffset;
        /// <summary>
        /// Built from localRotEulerOffset in OnOwnerInitialised, so edits to the Euler field after
        /// initialisation are not picked up.
        /// </summary>
        Quaternion localRotOffset = Quaternion.identity;

        //if we want to switch the controller on the parent while the child is attached
        [Header("When attaching switch parent animator to this override controller")]
        public AnimatorOverrideController parentOverrideController;

        //if we get detached, the position we want to detach to
        [Header("When detaching set to this transform")]
        public Transform targetTransform;

        /// <summary>
        /// parentAnimator, parent (the bone) and entityInstance are filled by OnAttachEventFired
        /// from the entity found by characterTagID. child and childAnimator are the owner's
        /// transform and first child Animator, set in OnOwnerInitialised.
        /// </summary>
        Animator parentAnimator;
        Animator childAnimator;
        Transform parent;
        Transform child;
        EntityBase entityInstance;
        EntityBase childEntityInstance;
        /// <summary>
        /// Hook kept on the child's animator object while attached and given a reference back to
        /// this component; it is destroyed on detach and by DoReset.
        /// </summary>
        EntityCarryableAnimatorHook entityAnimatorHook;
        bool isAttached = false;
        public bool IsAttached { get { return isAttached; } }
        /// <summary>
        /// The parent's controller as it was before an override controller is swapped in;
        /// DetachAnimEvent puts it back.
        /// </summary>
        RuntimeAnimatorController _originalParentController;

        [Header("Event names (don't change these once used in game)")]
        public string attachEventName = "Sarah_Pickup_Erik";

        public string detachEventName = "Sarah_Putdown_Erik";

        public string attach2EventName = "Attach_Erik";

        public string detach2EventName = "Detatch_Erik";

        [Header("Attach when animation event is triggered")]
        public bool setTriggerWhenAttachWanted = true;

        [ConditionalHide("setTriggerWhenAttachWanted")]
        public string attachTriggerName = "pickup_erik";

        [Header("Set this entity's trigger when the parent entity event above triggers")]
        public bool setChildTriggerOnAttach = true;

        [ConditionalHide("setChildTriggerOnAttach")]
        public string childTriggerOnAttachName = "pickup";

        [Header("Detach when animation event is triggered")]
        public bool setTriggerWhenDetachWanted = true;

        [ConditionalHide("setTriggerWhenDetachWanted")]
        public string detachTriggerName = "putdown_erik";

        [Header("Set this entity's trigger when the parent entity event above triggers")]
        public bool setChildTriggerOnDetach = true;

        [ConditionalHide("setChildTriggerOnDetach")]
        public string childTriggerOnDetachName = "putdown";

        /// <summary>
        /// Deactivated in AttachAnimEvent and reactivated in DetachAnimEvent, where null entries
        /// are skipped.
        /// </summary>
        public List<GameObject> gameobjectsToDisableWhenActive;

        /// <summary>
        /// The owner's CharacterController, disabled once the bone is found and enabled again in
        /// DetachAnimEvent.
        /// </summary>
        CharacterController _characterController;

        /// <summary>
        /// When set, OnUpdate retries the attach every frame until it succeeds. That attach skips
        /// the animator-trigger path, and the LateUpdate blend jumps straight to the bone.
        /// </summary>
        [HideInInspector]
        public bool spawnAttached;

        /// <summary>
        /// Destroys any EntityCarryableAnimatorHook this component still holds; called at the end
        /// of initialisation.
        /// </summary>
        void DoReset()
        {
            //disable loot-goblin reparenting
            if (entityAnimatorHook)
            {
                GameObject.Destroy(entityAnimatorHook);
            }
        }

        /// <summary>
        /// Caches the owner's transform, animator, CharacterController and EntityAnimated, and
        /// builds the rotation offset. It then registers one listener per event name, so each name
        /// must match what the game fires.
        /// </summary>
        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);
            entityAnimated = _owner.GetComponent<EntityAnimated>();

            owner = _owner;

            child = _owner.gameObject.transform;
            childAnimator = _owner.GetComponentInChildren<Animator>();
            _characterController = _owner.GetComponent<CharacterController>();

            localRotOffset = Quaternion.Euler(localRotEulerOffset);

            pickupEvent = EventManager.CreateEventData(attachEventName);
            EventManager.AddEventListener(pickupEvent, OnAttachEventFired);
            putdownEvent = EventManager.CreateEventData(detachEventName);
            EventManager.AddEventListener(putdownEvent, OnDetachEventFired);

            attachEvent = EventManager.CreateEventData(attach2EventName);
            EventManager.AddEventListener(attachEvent, OnAttachInstantlyEventFired);

            detachEvent = EventManager.CreateEventData(detach2EventName);
            EventManager.AddEventListener(detachEvent, OnDetachInstantlyEventFired);

            // The owner's own tag is what OnAttachEventFired and OnDetachEventFired later look up
            // to find the child entity.
            thisEntityTagID = owner.assetTagID;

            if (lerpTime < 0)
            {
                lerpTime = 0.001f;
            }
            DoReset();
        }

        public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
        {
        }

        private EntityAnimated entityAnimated;
        [HideInInspector]
        public EntityAnimated parentEntityAnimated;
        Vector3 lastPosition = Vector3.zero;
        Quaternion lastQuaternion = Quaternion.identity;

        /// <summary>
        /// While attached, clears spawnAttached so the retries stop, then syncs the animators each
        /// frame. While detached with spawnAttached set, it calls OnAttachEventFired every frame,
        /// logging a warning each time the try fails.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            if (isAttached)
            {
                spawnAttached = false;
                SyncAnimator();                
            }
            else
            {
                if (spawnAttached)
                {
                    OnAttachEventFired();
                }
            }
        }

        /// <summary>
        /// Seconds since the attach began; the LateUpdate blend runs while this is below lerpTime.
        /// </summary>
        float timer;

        /// <summary>
        /// LateUpdate runs after animation has been applied, so the pose written here is the one
        /// the frame shows.
        /// </summary>
        public void LateUpdate()
        {
            if (isAttached)
            {
                    //pin position of child to position where the child was at the time it was attached.
                    if (parent != null && timer < lerpTime && !snapTransform)
                    {
                        // Example with lerpTime 0.2: at timer 0.1 the weight is 0.5. At timer 0.19
                        // with deltaTime 0.02 the sum passes 0.2, so the weight is forced to 1 and
                        // the last blended frame lands exactly on the target.
                        float lerpPercent = (spawnAttached)? 1.0f : (timer + Time.deltaTime > lerpTime)? 1.0f : Mathf.Clamp01(timer / lerpTime);
                        // The blend ends at the offset from the bone that the child is then pinned to.
                        Vector3 targetPosition = useOffset ? parent.TransformPoint(localPosOffset) : parent.position;
                        Quaternion targetRotation = useOffset ? parent.rotation * localRotOffset : parent.rotation;
                        child.gameObject.transform.position = Vector3.Lerp(childOriginalPosition, targetPosition, lerpPercent);
                        child.gameObject.transform.rotation = Quaternion.Lerp(childOriginalQuaternion, targetRotation, lerpPercent);
                    }
                    else
                    {
                        // Once the blend ends (or on an instant attach) the child is pinned to its
                        // local offset (zero unless the offset option is on), and its animator
                        // object and the parent's root bone to zero local offset, every frame, so
                        // animation or root motion cannot drift the child off the bone.
                        child.gameObject.transform.localPosition = useOffset ? localPosOffset : Vector3.zero;
                        child.gameObject.transform.localRotation = useOffset ? localRotOffset : Quaternion.identity;

                        childAnimator.gameObject.transform.localPosition = Vector3.zero;
                        childAnimator.gameObject.transform.localRotation = Quaternion.identity;
                        // The parent's Root bone is looked up again every frame and zeroed as
                        // well.
                        if (entityInstance != null)
                        {
                            bipedInstance = entityInstance.GetComponentInChildren<BipedSkeletonRuntimeInstance>();
                            Transform b = TryBoneLookUp(bipedInstance, BipedSkeletonDefinition.eBone.Root);
                            if (b != null)
                            {
                                b.localPosition = Vector3.zero;
                                b.localRotation = Quaternion.identity;
                            }
                        }

                    }

                    // The last pinned world pose is kept every attached frame; DetachAnimEvent
                    // stands the owner there when it is released.
                    if (child != null)
                    {
                        lastPosition = child.gameObject.transform.position;
                        lastQuaternion = child.gameObject.transform.rotation;
                    }

                    timer += Time.deltaTime;
            }
            else
            {
                // snapTransform lasts for one attachment only and is cleared on the first detached
                // frame.
                snapTransform = false;
            }
        }

        /// <summary>
        /// With triggers disallowed, OnAttachEventFired reparents at once, and snapTransform makes
        /// LateUpdate skip the blend. The local pose is zeroed here even with useOffset on, but the
        /// next LateUpdate pins the offset again. allowTriggers is restored afterwards so later
        /// attaches can use the trigger path.
        /// </summary>
        public void OnAttachInstantlyEventFired()
        {
            allowTriggers = false;
            snapTransform = true;
            OnAttachEventFired();
            if (isAttached)
            {
                child.gameObject.transform.localPosition = Vector3.zero;
                child.gameObject.transform.localRotation = Quaternion.identity;
            }
            allowTriggers = true;
        }

        /// <summary>
        /// Zeroes the local pose of the child's animator object, undoing any offset it picked up
        /// from animation.
        /// </summary>
        public void OnAnimatorHookMove()
        {
            childAnimator.gameObject.transform.localPosition = Vector3.zero;
            childAnimator.gameObject.transform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// With allowTriggers off, OnDetachEventFired goes straight to DetachAnimEvent. lerpTime is
        /// set to 0.001 for the call and restored afterwards.
        /// </summary>
        public void OnDetachInstantlyEventFired()
        {
            allowTriggers = false;
            var savedLerpTime = lerpTime;
            lerpTime = 0.001f;
            OnDetachEventFired();
            lerpTime = savedLerpTime;
            allowTriggers = true;
        }

        //make sure we need to attach this entity to the parent and run the animevent listener then set a trigger
        public void OnAttachEventFired()
        {
            // Does nothing if already attached. The child is the entity found by the owner's own
            // tag and the parent is the one found by characterTagID; both must exist and the
            // parent must have the chosen bone.
            if (isAttached == false)
            {
                bool success = false;
                timer = 0;

                AssetTagID tmpEntity = null;
                EntityBase childEntity = null;
                if (thisEntityTagID != null)
                {
                    tmpEntity = thisEntityTagID;
                    childEntity = AppManagerSomerville.Helper_FindEntity(tmpEntity);
                }

                if (characterTagID != null)
                {
                    entityInstance = AppManagerSomerville.Helper_FindEntity(characterTagID);
                    if(entityInstance)
                    {
                        parentEntityAnimated = entityInstance.GetComponent<EntityAnimated>();
                    }
                }

                if (entityInstance != null & childEntity != null)  
                {
                    childEntityInstance = childEntity;
                    // The parent entity is told about the child before the bone lookup, even when
                    // that lookup then fails.
                    entityInstance.OnEntityAttached(true, childEntityInstance);
                    bipedInstance = entityInstance.GetComponentInChildren<BipedSkeletonRuntimeInstance>();

                    //find the bone
                    parent = TryBoneLookUp(bipedInstance, this.bone);

                    if (parent)
                    {
                        parentAnimator = entityInstance.GetComponentInChildren<Animator>();
                        _originalParentController = parentAnimator.runtimeAnimatorController;
                        if (_characterController)
                        {
                            _characterController.enabled = false;
                        }
                        // The trigger path is taken only with a parent animator, triggers wanted,
                        // no spawn-attach, triggers allowed and no snap. Otherwise the reparenting
                        // happens immediately in the else branch.
                        if (parentAnimator && setTriggerWhenAttachWanted && !spawnAttached && allowTriggers && !snapTransform)
                        {
                            //make sure the animevent listener is attached
                            AnimationEventListener listener = AnimationEventListener.GetOrAddListener(parentAnimator);
                            // The child's attach component is added once as a message target of
                            // the parent's AnimationEventListener, so animation events from the
                            // parent's clips can reach it.
                            EntityComponentAttachEntity entityComponentAttachEntity = childEntity.GetEntityComponent<EntityComponentAttachEntity>();
                            if (entityComponentAttachEntity)
                            {
                                if (listener != null && !listener.messageTargets.Contains(entityComponentAttachEntity.gameObject))
                                {
                                    listener.AddMessageTarget(entityComponentAttachEntity.gameObject);
                                }
                            }

                            // Sets the pickup trigger on the parent and, if wanted, the matching
                            // trigger on the child. isAttached stays false on this path.
                            SomervilleUtils.AnimatorSetTrigger(parentAnimator, attachTriggerName, false);
                            if (childAnimator && setChildTriggerOnAttach)
                            {
                                SomervilleUtils.AnimatorSetTrigger(childAnimator, childTriggerOnAttachName, false);
                            }
                            //do not attach here - wait until the messages comes through to OnAttachEventFired
                            success = true;
                        }
                        else
                        {
                            AttachAnimEvent();
                            if (animStateNameWhenAttached != "")
                            {
                                childAnimator.Play(animStateNameWhenAttached);
                                parentAnimator.Play(animStateNameWhenAttached);
                            }
                            success = true;
                        }
                    }
                }

                // Reached when an entity, the skeleton or the bone was missing; the attach state
                // is left as it was.
                if (!success)
                {
                    Debug.LogWarning("Failed to trigger attach entity");
                }
            }
        }

        /// <summary>
        /// Removes the AnimationEventListener from the parent animator's object and unregisters the
        /// four event listeners before the base teardown.
        /// </summary>
        public override void OnOwnerDestroyed()
        {
            if (parentAnimator != null && parentAnimator.gameObject != null)
            {
                AnimationEventListener animationEventListener = parentAnimator.gameObject.GetComponent<AnimationEventListener>();
                if (animationEventListener != null)
                {
                    Destroy(animationEventListener);
                }
            }

            EventManager.RemoveEventListener(pickupEvent, null);
            EventManager.RemoveEventListener(putdownEvent, null);
            EventManager.RemoveEventListener(attachEvent, null);
            EventManager.RemoveEventListener(detachEvent, null);
            base.OnOwnerDestroyed();
        }

        /// <summary>
        /// Unity calls this when the component is destroyed; it unregisters the pickup and putdown
        /// listeners.
        /// </summary>
        public void OnDestroy()
        {
            EventManager.RemoveEventListener(pickupEvent, null);
            EventManager.RemoveEventListener(putdownEvent, null);
        }

        /// <summary>
        /// Ignored while detached. The trigger path registers the owner's attach component with the
        /// parent's listener and sets the putdown triggers, leaving the release itself to
        /// DetachAnimEvent. Without a parent animator, or with triggers unwanted or disallowed, it
        /// releases immediately.
        /// </summary>
        public void OnDetachEventFired()
        {
            if (isAttached)
            {
                if (parentAnimator && setTriggerWhenDetachWanted && allowTriggers)
                {
                    if (setTriggerWhenDetachWanted)
                    {
                        var thisEntity = AppManagerSomerville.Helper_FindEntity(thisEntityTagID);
                        AnimationEventListener listener = AnimationEventListener.GetOrAddListener(parentAnimator);
                        var entityComponentAttachEntity = thisEntity.GetEntityComponent<EntityComponentAttachEntity>();
                        if (entityComponentAttachEntity && thisEntity)
                        {
                            if (listener != null && !listener.messageTargets.Contains(entityComponentAttachEntity.gameObject))
                            {
                                listener.AddMessageTarget(entityComponentAttachEntity.gameObject);
                            }
                        }
                        // Each trigger is reset and then set, so it is pending exactly once after
                        // this call.
                        SomervilleUtils.AnimatorResetTrigger(parentAnimator, detachTriggerName, false);
                        SomervilleUtils.AnimatorSetTrigger(parentAnimator, detachTriggerName, false);
                        if (setChildTriggerOnDetach)
                        {
                            SomervilleUtils.AnimatorResetTrigger(childAnimator, childTriggerOnDetachName, false);
                            SomervilleUtils.AnimatorSetTrigger(childAnimator, childTriggerOnDetachName, false);
                        }
                    }
                }
                else
                {
                    DetachAnimEvent();
                }
            }
        }

        //sync animators so that they both do the same ( I guess this might be a bit expensive going forwards, but we needed crazy sync for the goblin dance thing so we needed crazy level animation sync)
        private void SyncAnimator()
        {
            //if attached then sync the animators
            if (isAttached && childAnimator != null && parentAnimator != null)
            {
                //apply parent animation states to the child;
                foreach (var param in childAnimator.parameters)
                {
                    // Only child parameters whose name the parent also has are copied, switching
                    // on the child's parameter type. All others keep the child's own values.
                    if (SomervilleUtils.AnimatorHasParameter(parentAnimator, param.name))
                    {
                        switch (param.type)
                        {
                            case AnimatorControllerParameterType.Float:
                                {
                                    childAnimator.SetFloat(param.name, parentAnimator.GetFloat(param.name));
                                    break;
                                }
                            case AnimatorControllerParameterType.Int:
                                {
                                    childAnimator.SetInteger(param.name, parentAnimator.GetInteger(param.name));
                                    break;
                                }
                            case AnimatorControllerParameterType.Bool:
                                {
                                    childAnimator.SetBool(param.name, parentAnimator.GetBool(param.name));
                                    break;
                                }
                            case AnimatorControllerParameterType.Trigger:
                                {
                                    // A trigger still pending on the parent reads true from
                                    // GetBool and is raised on the child. Once the parent has
                                    // consumed it, any pending copy on the child is cleared.
                                    if (parentAnimator.GetBool(param.name))
                                    {
                                        childAnimator.SetTrigger(param.name);
                                    }
                                    else if (childAnimator.GetBool(param.name))
                                    {
                                        childAnimator.ResetTrigger(param.name);
                                    }
                                    break;
                                }
                        }
                    }
                }
                // Layers are matched by name. A child layer takes the parent's weight only when
                // the parent's matching index is above zero.
                for (int i = 0; i < childAnimator.layerCount; i++)
                {
                    var thisLayer = SomervilleUtils.AnimatorGetLayerIndex(parentAnimator, childAnimator.GetLayerName(i));
                    if (thisLayer > 0)
                    {
                        childAnimator.SetLayerWeight(i, parentAnimator.GetLayerWeight(thisLayer));
                    }
                }
                // The parent's base-layer normalizedTime counts completed loops in its whole part,
                // so 2.25 is a quarter into the third loop. It is written every frame to the child
                // float parent_motion_time.
                var animState = parentAnimator.GetCurrentAnimatorStateInfo(0);
                var time = animState.normalizedTime;

                childAnimator.SetFloat("parent_motion_time",time);
            }

        }

        //this is for handling the attach event
        private void AttachAnimEvent()
        {
            // Records the child's world pose as the blend start, then reparents it keeping world
            // position, so the child does not jump before LateUpdate moves it.
            if (child != null && parent != null)
            {
                childOriginalPosition = childEntityInstance.transform.position;
                childOriginalQuaternion = childEntityInstance.transform.rotation;
                child.SetParent(parent, true);
                isAttached = true;
                timer = 0;

                if (childAnimator)
                {
                    // The attach triggers are cleared on both animators once attachment has
                    // actually happened.
                    if (setChildTriggerOnAttach)
                    {
                        SomervilleUtils.AnimatorResetTrigger(childAnimator, childTriggerOnAttachName, false);
                    }
                    // Reuses a hook already on the animator object or adds one, then hands it this
                    // component.
                    entityAnimatorHook = childAnimator.gameObject.GetComponent<EntityCarryableAnimatorHook>();
                    if (entityAnimatorHook == null)
                    {
                        entityAnimatorHook = childAnimator.gameObject.AddComponent<EntityCarryableAnimatorHook>();
                    }
                    entityAnimatorHook.carryableComponent = this;
                }

                if (parentAnimator)
                {
                    // The parent controller is swapped only when an override is set, and the
                    // current one is saved first so detach can restore it.
                    if (parentOverrideController != null)
                    {
                        _originalParentController = parentAnimator.runtimeAnimatorController;
                        parentAnimator.runtimeAnimatorController = parentOverrideController;
                    }
                    if (setTriggerWhenAttachWanted)
                    {
                        SomervilleUtils.AnimatorResetTrigger(parentAnimator, attachTriggerName, false);
                    }
                }

                foreach (var gameobject in gameobjectsToDisableWhenActive)
                {
                    gameobject.SetActive(false);
                }
            }
        }

        //this is for handling the detach event - notice we're using the difference between the last positon and quaternion of the child vs the parent to detach
        private void DetachAnimEvent()
        {
            // Only runs when a bone was found at attach time.
            if (parent != null)
            {
                if (child != null && parent != null)
                {
                    entityAnimatorHook = childAnimator.gameObject.GetComponent<EntityCarryableAnimatorHook>();
                    if (entityAnimatorHook)
                    {
                        Destroy(entityAnimatorHook);
                    }
                    // The owner is returned to the original parent recorded by EntityAnimated,
                    // keeping its world pose. PositionTracker then takes the last pinned pose with
                    // only its yaw kept: last Euler (20, 90, 5) becomes (0, 90, 0), so the owner
                    // stands upright.
                    entityAnimated.RemoveAnyReparenting();
                    owner.gameObject.transform.SetParent(entityAnimated.OriginalParent, true);
                    var quat = lastQuaternion.eulerAngles;
                    quat.x = 0;
                    quat.z = 0;
                    owner.PositionTracker.position = lastPosition;
                    owner.PositionTracker.rotation = Quaternion.Euler(quat);
                    isAttached = false;
                    if (entityInstance)
                    {
                        entityInstance.OnEntityAttached(false, childEntityInstance);
                    }
                    if (parentOverrideController != null)
                    {
                        parentAnimator.runtimeAnimatorController = _originalParentController;
                    }
                }
                if (_characterController)
                {
                    _characterController.enabled = true;
                }
                foreach (var gameobject in gameobjectsToDisableWhenActive)
                {
                    if (gameobject != null)
                    {
                        gameobject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the bone's transform, or null when the skeleton or the bone is missing; callers
        /// treat null as a failed lookup.
        /// </summary>
        private Transform TryBoneLookUp(BipedSkeletonRuntimeInstance instance, BipedSkeletonDefinition.eBone bone)
        {
            Transform boneTransform = null;
            if (instance)
            {
                GameObject obj = instance.GetBone(bone);
                if (obj)
                {
                    boneTransform = obj.transform;
                }
            }
            return boneTransform;
        }

        /// <summary>
        /// Cleared by the instant attach and detach methods for the length of their call, so the
        /// animator-trigger paths are bypassed.
        /// </summary>
        [HideInInspector]
        public bool allowTriggers = true;
        /// <summary>
        /// Set by an instant attach. While it is set, LateUpdate pins instead of blending and the
        /// attach trigger path is skipped.
        /// </summary>
        bool snapTransform;
        BipedSkeletonRuntimeInstance bipedInstance;

        /// <summary>
        /// The child's world pose at the moment of attaching, used as the start of the LateUpdate
        /// blend.
        /// </summary>
        private Vector3 childOriginalPosition;

        private Quaternion childOriginalQuaternion;

        /// <summary>
        /// Event data for the four event names, built in OnOwnerInitialised and used again to
        /// unregister the listeners at teardown.
        /// </summary>
        private EventData pickupEvent;

        private EventData putdownEvent;

        private EventData attachEvent;

        private EventData detachEvent;

        private AssetTagID thisEntityTagID;
    }
}
