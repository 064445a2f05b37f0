using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Attaches game object to bone transform of the animation skeleton.
	/// Will also keep parameter values in sync between any input animator and the entity's animator.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class SimpleAttachment : MonoBehaviour
	{
		[SerializeField]
		public AssetTagID characterTagID = null;
		[SerializeField, HideInInspector]
		public AssetTagID attachmentTagID = null;
		[Header("Child object attached")]
		public Transform child;
		[HideInInspector]
		public Transform parent;
		[Header("Parent bone to attach to")]
		public BipedSkeletonDefinition.eBone bone;
		Quaternion localRotOffset = Quaternion.identity;
		public bool useOffset = false;
		[ConditionalHide("useOffset")]
		public Vector3 localPosOffset = new Vector3();
		[ConditionalHide("useOffset")]
		public Vector3 localRotEulerOffset = new Vector3();
		[Header("When detaching set to this transform")]
		public Transform targetTransform = null;
		public bool enableInTimeline = false;
		
		[Header("Attach when animation even is triggered")]
		public bool animationAttachEvent = false;
		public bool setTriggerWhenActivated = false;
		[ConditionalHide("setTriggerWhenActivated")]
		public string triggerName = "";
		Transform attachTransform = null;
		Animator parentAnimator = null;	// The animator into which the object will be attached.
		Animator childAnimator = null;	// The animator that may be on the object that will be attached.
		EntityBase entityInstance;
		Transform originalParent = null;
		public bool attach = true;
		bool isAttached = false;
		[Header("When attaching switch parent animator to this override controller")]
		public AnimatorOverrideController parentOverrideController = null;
		RuntimeAnimatorController _originalController = null;

        private bool active = false;

		void Awake()
		{
			if(useOffset)
			{
				// attachTransform is never assigned in this class, so in practice the Euler offset
				// branch is the one that runs.
				if(attachTransform != null)
				{
					localRotOffset = Quaternion.Inverse(attachTransform.rotation) * child.rotation;
					localPosOffset = (child.position - attachTransform.position);
				}
				else
				{
					localRotOffset = Quaternion.Euler(localRotEulerOffset);
				}	
			}
			childAnimator = GetComponent<Animator>();
		}

		// If the parent object has root motion animation,
		// move/rotate this object to be the same as the parent bone.
		public bool applyRootMotion = false;
		/// <summary>
		/// While attached, zeroing the local pose keeps root motion from drifting this object off
		/// the bone.
		/// </summary>
		void OnAnimatorMove()
		{
			if(active&&isAttached)
			{
                // The animator may be trying to move this object by root animation,
                // but we must match the transform of the parent bone instead.
                if (applyRootMotion == false)
                {
                    this.transform.localPosition = Vector3.zero;
                    this.transform.localRotation = Quaternion.identity;
                }
            }
		}

		void OnEnable()
		{
			// On re-enable active is still false (OnDisable cleared it), so the entity lookup
			// waits for Update.
			if(isActiveAndEnabled&&active)
			{
				FindEntity();
			}
		}

        void OnDisable()
        {
			active = false;
			isAttached = false;
        }

        public void Update()
		{
			// Set before the attach checks, so OnAnimatorMove only takes effect once Update has
			// run.
			active = true;
			if(attach&&!isAttached)
			{
				if(parent==null)
				{
					FindEntity();
				}
				// With animationAttachEvent on, attaching is left to an animation event calling
				// AttachAnimEvent through the listener.
				if(!animationAttachEvent && parent!=null)
				{
					AttachAnimEvent();
				}
			}
			else if(!attach && isAttached)
			{
				isAttached = false;
				child.SetParent(originalParent);

				if(targetTransform)
				{
					child.rotation = targetTransform.rotation;
					child.position = targetTransform.position;
				}

				// Assumes parentAnimator was found when attaching; the original controller was
				// captured in FindEntity.
				parentAnimator.runtimeAnimatorController = _originalController;

				parent = null;
			}

            // Synchronize the animator parameter values on any animator on this child 
            // object with either matching or assigned values in the parent animator.
            if (isAttached && childAnimator != null && parentAnimator != null)
			{
                // Only parameters with the same name in both animators are copied; trigger
                // parameters are not synced.
                foreach (var childParam in childAnimator.parameters)
				{
			        if (SomervilleUtils.AnimatorHasParameter(parentAnimator, childParam.name))
                    {
                        switch (childParam.type)
                        {
                            case AnimatorControllerParameterType.Float:
								childAnimator.SetFloat(childParam.name, parentAnimator.GetFloat(childParam.name));
                                break;

                            case AnimatorControllerParameterType.Int:
                                childAnimator.SetInteger(childParam.name, parentAnimator.GetInteger(childParam.name));
                                break;

                            case AnimatorControllerParameterType.Bool:
                                childAnimator.SetBool(childParam.name, parentAnimator.GetBool(childParam.name));
                                break;
                        }
                    }
				}

				// Set the motion time of the animation to the same as it's parent so we can sync up to phases of the motion.
                float time = parentAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                // The child controller must declare a float "parent_motion_time"; it receives the
                // normalized time of parent layer 0, which goes past 1 on looping states.
                childAnimator.SetFloat("parent_motion_time", time);
            }
		}

		public bool IsInTimeline()
		{
			if(childAnimator!=null)
			{
				BrivatiaSequenceTimelineUser juser = childAnimator.GetComponent<BrivatiaSequenceTimelineUser> ();
				if(juser)
				{
					// Without a timeline user component the object counts as not in a timeline.
					return juser.CharacterIsBeingTimelineControlled;
				}
			}

			return false;
		}

        void FindEntity()
        {
			if(parent==null)
			{
				if(characterTagID!=null)
				{
					entityInstance = AppManagerSomerville.Helper_FindEntity(characterTagID);
				}

				if(entityInstance!=null)
				{	
					BipedSkeletonRuntimeInstance instance = entityInstance.GetComponentInChildren<BipedSkeletonRuntimeInstance>();
					parent = TryBoneLookUp(instance, bone);

					parentAnimator = entityInstance.GetComponentInChildren<Animator>();

					if(child != null)
					{
						childAnimator = child.GetComponentInChildren<Animator>();
					}

					// Captured on every lookup, before any override is applied, so detaching
					// restores it.
					_originalController = parentAnimator.runtimeAnimatorController;

                    if (parentAnimator && animationAttachEvent)
					{
						AnimationEventListener listener = AnimationEventListener.GetOrAddListener(parentAnimator);
						// The Contains check keeps this object from being registered twice as a
						// message target.
						if (listener != null && !listener.messageTargets.Contains(gameObject))
						{
							listener.messageTargets.Add(gameObject);
						}
						if (setTriggerWhenActivated)
						{
							// Resetting first clears any trigger left pending, so only one fire is
							// queued.
							SomervilleUtils.AnimatorResetTrigger(parentAnimator, triggerName);
                            SomervilleUtils.AnimatorSetTrigger(parentAnimator, triggerName);
                        }
					}
				}
			}
		}

		void AttachAnimEvent()
		{
			// don't allow attachments on characters while they are in the timeline (eg. during a cutscene)
			if((IsInTimeline() && enableInTimeline) || !IsInTimeline())
			{
				if(parent==null)
				{
					FindEntity();
				}

				if(child == null && attachmentTagID!=null)
				{
					EntityBase entity = AppManagerSomerville.Helper_FindEntity(attachmentTagID);
					if(entity!=null)
					{
						child = entity.transform;
					}
				}

				// Offsets are applied in the bone's local space after reparenting.
				if(child != null && parent!=null)
				{
                    if (child.parent != parent)
                    {
                        originalParent = child.parent;
                    }
					child.SetParent(parent);
					child.localPosition = localPosOffset;
					child.localRotation = localRotOffset;
					
                    isAttached = true;

                    if (parentOverrideController != null)
                    {
                        parentAnimator.runtimeAnimatorController = parentOverrideController;
                    }
				}

                if (animationAttachEvent)
                {
                    // Deregisters even when nothing attached, so a listener-driven attach is
                    // one-shot until FindEntity registers again.
                    AnimationEventListener listener = AnimationEventListener.GetOrAddListener(parentAnimator);
                    if (listener != null && listener.messageTargets.Contains(gameObject))
                    {
                        listener.messageTargets.Remove(gameObject);
                    }
                }
            }
		}

		Transform TryBoneLookUp(BipedSkeletonRuntimeInstance instance, BipedSkeletonDefinition.eBone bone)
        {
			if(instance)
			{
				// A missing bone leaves parent null and the lookup is retried next Update.
				GameObject go = instance.GetBone(bone, false);
				if(go)
				{
					return go.transform;
				}
			}

			return null;
        }
	}
}
