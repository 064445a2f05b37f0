/*
 * Drives a character's full-body IK from per-frame gameplay requests and can also build and manage
 * a PuppetMaster ragdoll. Callers post limb goals through SetIK and the Set*IK methods, and
 * SetLimbStateTarget stores each goal per limb in this object's local space. OnLateUpdate then
 * eases each limb's IK target toward its goal in LerpIKTargets and passes the weights to the
 * FullBodyBipedIK solver, while OnClear drops the weight of limbs that got no request, unless
 * allowDebug is set. Grounder weight eases toward the value set by SetFootIK.
 * RebuildFromBoneDefinition wires the solver's bones from a skeleton instance, and OnUpdate builds
 * the puppet and switches it off after a short frame countdown, after which the ragdoll calls take
 * effect.
 */
using Godeos_FX;
using RootMotion;
using RootMotion.FinalIK;
using RootMotion.Dynamics;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	////////////////////////////////////////////////////////////////////////////////////////////////
	//
	// BipedIKManager
	//
	// if applying ikTargetPulls to any of the IK limbs, the weight must be set to 0
	//

	public class BipedIKManager : MonoBehaviour
    {
		public BipedIKLerp.eIKPart debugIKPart = BipedIKLerp.eIKPart.RightHand;

		/// <summary>
		/// Grounder IK fades in only below this height above the floor: SetFootIK maps a distance
		/// of 0 to weight 1 and this height or more to weight 0.
		/// </summary>
		public float maxHeightForGrounderIk = 0.25f;
		/// <summary>
		/// Rates are in weight units per second for UpdateGrounderIK, with the on rate used while
		/// rising and the off rate while falling, so with these defaults a full fade-in takes 2 s
		/// and a fade-out 0.25 s.
		/// </summary>
		public float grounderIKOnRate = 0.5f;
		public float grounderIKOffRate = 4f;

		// 
		public float TestClipY = -1f;

		//
		// IK lerp - how fast we lerp twixt Ik points
		[Header("IK lerp - how fast we lerp twixt Ik points")]
		public float ikLerpRatePosition = 4f;
		/// <summary>
		/// The position rate is distance per second for Vector3.MoveTowards and the rotation rate
		/// is degrees per second for Quaternion.RotateTowards, so a 0.016 s frame gives steps of
		/// 0.064 and 11.52 degrees.
		/// </summary>
		public float ikLerpRateRotation = 720f;

		// Once we have been lerping this long we become locked on to target
		[Header("Once we have been lerping this long we become locked on to target")]
		public float ikLockOnPeriod = 0.25f;

		[Header("Debug Settings")]
		public bool showIKDebugForPart = false;
		public bool allowDebug = true;

		//
		[System.Serializable]
		public class LimbData
		{
			/// <summary>
			/// TargetValue is the requested weight, currentValue is the weight handed to the
			/// solver, and transform is the goal object that the solver follows.
			/// </summary>
			public LerpableValue target;
			/// <summary>
			/// Set by the last Set*IK call; when false, OnLateUpdate gives the solver a rotation
			/// weight of 0 for this limb.
			/// </summary>
			public bool includesRotationIK { get; set; }
			/// <summary>
			/// Each Set*IK call sets this and OnClear clears it, so a limb still false when OnClear
			/// runs has its target weight dropped to 0.
			/// </summary>
			public bool setThisFrame { get; set; }
			public BipedIKLerp.eIKPart part = BipedIKLerp.eIKPart.Body;
		}

		[Header("IK Components - so we can update them if animatePhysics is used")]
		public IK[] finalIKcomponents;

		public bool animatePhysicsInUse = false;

		//
		[Header("Animation IL Limbs")]
		public AnimIKManager animationIKLimbs;

		//
		[Header("Foot Grounding IK")]
		public GrounderFBBIK grounderFBBIK;
		float currentGrounderIKWeight = 0f;
		float targetGrounderIKWeight = 0f;

		//
		[Header("Crawl Grounding IK")]
		public GroundingCrawl crawlGrounder;

		//
		[Header("Full Body IK")]
		public FullBodyBipedIK fullBodyBipedIK;
		public AimIK aimIK;
		/// <summary>
		/// Awake creates one state per entry, and LimbState indexes those states by the part's
		/// integer value, so this list needs more entries than the highest part value used, or the
		/// lookup throws.
		/// </summary>
		public List<LimbData> limbs;

		// one for each limb!

		List<IkLimbState> limbStates;

		//
		class IkLimbState
		{
			/// <summary>
			/// The goal is kept relative to this object, so it turns and moves with the character
			/// between requests.
			/// </summary>
			public Vector3 targetLocalPosition;
			public Quaternion targetLocalRotation;
			/// <summary>
			/// Only SetPullTransformIK sets this; LerpIKTargets re-reads its world pose once and
			/// then clears it.
			/// </summary>
			public Transform targetTransform;
			/// <summary>
			/// Owners are compared both by reference and by name, and a change of either restarts
			/// the lock-on timer.
			/// </summary>
			public GameObject currentOwner;
			public string currentOwnerName;
			/// <summary>
			/// Counts time since the owner changed; once it reaches ikLockOnPeriod, lockedOn
			/// becomes true and the goal is copied outright instead of eased.
			/// </summary>
			public float timeUnderCurrentOwner = 0f;
			public bool lockedOn = false;
		}

		/// <summary>
		/// With animatePhysicsInUse, the listed Final IK components are disabled here so they do
		/// not solve by themselves, and OnLateUpdate runs their solvers instead.
		/// </summary>
		void Awake()
		{
			// create a state for each Ik Limb
			limbStates = new List<IkLimbState>();
			foreach (var limbData in limbs)
			{
				limbStates.Add(new IkLimbState());
			}

			// 
			if(animatePhysicsInUse)
            {
				for(int i=0; i<finalIKcomponents.Length; i++)
                {
					finalIKcomponents[i].Disable();
                }
            }
		}

		void FixedUpdate()
		{
			// manage animate physics!
			if (animatePhysicsInUse)
			{
				// Marks that a physics step happened; OnLateUpdate runs the disabled solvers only
				// when it sees this flag and then clears it, so they solve at most once per
				// rendered frame.
				updateFrame = true;
			}
		}

		//
		//
		public void OnClear()
		{
			// While allowDebug is true, which is its default, the method returns at once and no
			// limb weight is dropped.
			if (allowDebug)
			{
				return;
			}

			foreach (var item in limbs)
			{
				if (item.setThisFrame)
				{
					item.setThisFrame = false;
				}
				else
				{
					// A limb that got no request since the last clear fades out, because its
					// target weight goes to 0 and the solver follows the eased currentValue.
					item.target.TargetValue = 0;
				}
			}
		}

		//
		Transform TryBoneLookUp(BipedSkeletonRuntimeInstance instance, BipedSkeletonDefinition.eBone bone)
		{
			// Returns null when the instance is missing or has no object for the bone, so callers
			// can test for optional bones.
			if (instance)
			{
				GameObject boneObject = instance.GetBone(bone);
				if (boneObject)
				{
					return boneObject.transform;
				}
			}
			return null;
		}

		// after eCharacterRebuildIK - apply ik references from the skeleton definitions
		public void RebuildFromBoneDefinition(BipedSkeletonRuntimeInstance instance)
		{
			// Root ref
			BipedReferences references = new BipedReferences();

			// Bones the rig lacks stay null here, and the solver is given whatever was found.
			references.root = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.Root);
			references.pelvis = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.Hips);
			references.leftThigh = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.LeftUpperLeg);
			references.leftCalf = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.LeftLowerLeg);
			references.leftFoot = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.LeftFoot);
			references.rightThigh = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.RightUpperLeg);
			references.rightCalf = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.RightLowerLeg);
			references.rightFoot = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.RightFoot);
			references.leftUpperArm = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.LeftUpperArm);
			references.leftForearm = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.LeftForeArm);
			references.leftHand = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.LeftHand);

			// bala lacks a left forearm and left hand - slide em in
			if (references.leftForearm == null)
			{
				// The two new objects are chained under the left upper arm, each 0.1 along its
				// parent's local z, and become the forearm and hand. This needs the left upper arm
				// to have been found, since its transform is read without a null test, and any
				// left hand found earlier is replaced.
				Debug.Log("Rig is missing leftFormArm (is this Bala?) - adding fake joints ...");

				// build some dummy GameObjects
				GameObject leftForearmDummy = new GameObject("fake_forearm");
				GameObject leftHandDummy = new GameObject("fake_hand");
				leftForearmDummy.transform.SetParent(references.leftUpperArm.transform);
				leftForearmDummy.transform.localPosition = new Vector3(0, 0, 0.1f);
				leftHandDummy.transform.SetParent(leftForearmDummy.transform);
				leftHandDummy.transform.localPosition = new Vector3(0, 0, 0.1f);

				// assign 
				references.leftForearm = leftForearmDummy.transform;
				references.leftHand = leftHandDummy.transform;
			}

			references.rightUpperArm = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.RightUpperArm);
			references.rightForearm = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.RightForeArm);
			references.rightHand = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.RightHand);
			references.head = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.Head);
			// Keeps only those of Spine1 to Spine3 that exist, in that order, so a rig with Spine1
			// and Spine3 gives a two-entry array.
			references.spine = GetExistingBones(instance,new List<BipedSkeletonDefinition.eBone>
			{
				BipedSkeletonDefinition.eBone.Spine1,
				BipedSkeletonDefinition.eBone.Spine2,
				BipedSkeletonDefinition.eBone.Spine3
			});
			// The chest handed to the solver is Spine2, or Spine1 when Spine2 is absent, and null
			// if neither exists.
			Transform chest = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.Spine2);
			if (chest == null)
			{
				chest = this.TryBoneLookUp(instance, BipedSkeletonDefinition.eBone.Spine1);
			}
			fullBodyBipedIK.SetReferences(references, chest);

			// The ragdoll is built on every rebuild while usePuppetMaster is set, whatever
			// puppetBuilt says.
			if(usePuppetMaster)
				BuildPuppet(instance);
		}

		//
		Transform[] GetExistingBones(BipedSkeletonRuntimeInstance instance, List<BipedSkeletonDefinition.eBone> bones)
		{
			// Missing bones are skipped rather than stored as null, and a null instance yields an
			// empty array.
			List<Transform> results = new List<Transform>();
			for (int i = 0; i < bones.Count; ++i)
			{
				Transform bone = this.TryBoneLookUp(instance, bones[i]);
				if (bone)
				{
					results.Add(bone);
				}
			}
			return results.ToArray();
		}

		//
		public void ActivateRagdoll()
		{
			// Acts only after OnUpdate's countdown has set puppetMasterDisabled, so before that
			// this call does nothing; it then re-activates the puppet object and sets it Dead.
			if(puppetMasterDisabled)
			{
				puppetMaster.gameObject.SetActive(true);
				puppetMaster.state = PuppetMaster.State.Dead;
			}
		}

		//
		public void ApplyForceToRagdoll(Vector3 force)
		{
			if (puppetMasterDisabled)
			{
				// The impulse goes through the Rigidbody on the first collider of muscle 0;
				// nothing happens if that muscle has no collider or its object has no Rigidbody.
				int muscleIndex = 0; // upper
				Collider collider = puppetMaster.muscles[muscleIndex].colliders.Length > 0 ? puppetMaster.muscles[muscleIndex].colliders[0] : null;
				Rigidbody rb = collider ? collider.gameObject.GetComponent<Rigidbody>() : null;
				if (rb)
				{
					rb.AddForce(force, ForceMode.Impulse);
				}
			}
		}

		//
		public void SetRagdollAlive()
		{
			// Uses the same gate as ActivateRagdoll, so it only acts once the countdown in
			// OnUpdate has finished.
			if (puppetMasterDisabled)
			{
				puppetMaster.state = PuppetMaster.State.Alive;
			}
		}

		//
		void BuildPuppet(BipedSkeletonRuntimeInstance instance)
		{
			BipedRagdollReferences puppetBoneReferences = new BipedRagdollReferences();
			// Unlike TryBoneLookUp, these reads have no null test, so every bone listed here must
			// exist. The chest here is Spine4, not the Spine2 or Spine1 chest given to the IK
			// solver.
			puppetBoneReferences.root = instance.GetBone(BipedSkeletonDefinition.eBone.Root).transform;
			puppetBoneReferences.hips = instance.GetBone(BipedSkeletonDefinition.eBone.Hips).transform;
			puppetBoneReferences.spine = instance.GetBone(BipedSkeletonDefinition.eBone.Spine1).transform;
			puppetBoneReferences.chest = instance.GetBone(BipedSkeletonDefinition.eBone.Spine4).transform;
			puppetBoneReferences.head = instance.GetBone(BipedSkeletonDefinition.eBone.Head).transform;
			puppetBoneReferences.leftUpperLeg = instance.GetBone(BipedSkeletonDefinition.eBone.LeftUpperLeg).transform;
			puppetBoneReferences.leftLowerLeg = instance.GetBone(BipedSkeletonDefinition.eBone.LeftLowerLeg).transform;
			puppetBoneReferences.leftFoot = instance.GetBone(BipedSkeletonDefinition.eBone.LeftFoot).transform;
			puppetBoneReferences.rightUpperLeg = instance.GetBone(BipedSkeletonDefinition.eBone.RightUpperLeg).transform;
			puppetBoneReferences.rightLowerLeg = instance.GetBone(BipedSkeletonDefinition.eBone.RightLowerLeg).transform;
			puppetBoneReferences.rightFoot = instance.GetBone(BipedSkeletonDefinition.eBone.RightFoot).transform;
			puppetBoneReferences.leftUpperArm = instance.GetBone(BipedSkeletonDefinition.eBone.LeftUpperArm).transform;
			puppetBoneReferences.leftLowerArm = instance.GetBone(BipedSkeletonDefinition.eBone.LeftForeArm).transform;
			puppetBoneReferences.leftHand = instance.GetBone(BipedSkeletonDefinition.eBone.LeftHand).transform;
			puppetBoneReferences.rightUpperArm = instance.GetBone(BipedSkeletonDefinition.eBone.RightUpperArm).transform;
			puppetBoneReferences.rightLowerArm = instance.GetBone(BipedSkeletonDefinition.eBone.RightForeArm).transform;
			puppetBoneReferences.rightHand = instance.GetBone(BipedSkeletonDefinition.eBone.RightHand).transform;

			// Build our ragdoll
			BipedRagdollCreator.Options options = BipedRagdollCreator.AutodetectOptions(puppetBoneReferences);
			BipedRagdollCreator.Create(puppetBoneReferences, options);
			// PuppetMaster is set up from the object that holds the Animator; the parent of the
			// new PuppetMaster transform is then moved under that object's former parent.
			var highestTransform = instance.GetBone(BipedSkeletonDefinition.eBone.ObjectWithAnimatorComponent).transform;
			Transform puppetParent = highestTransform.parent;

			//
			puppetMaster = PuppetMaster.SetUp(highestTransform, PuppetMasterCharacterControllerLayer, PuppetMasterRagdollLayer);
			puppetMaster.transform.parent.SetParent(puppetParent);

			//
			PuppetMaster prefabPuppetMaster = fullPuppetPrefab ? fullPuppetPrefab.GetComponentInChildren<PuppetMaster>() : null;

			if(prefabPuppetMaster != null)
            {
				// MUSCLE JOINT VALUES
				// mechanically copy the bit values from the colliders and do id-for-id the physics mappings
				for (int n = prefabPuppetMaster.muscles.Length, i = 0; i < n; i++)
				{
					ConfigurableJoint prefabJoint = prefabPuppetMaster.muscles[i].joint;
					ConfigurableJoint puppetJoint = puppetMaster.muscles[i].joint;

					Muscle.Props prefabProp = prefabPuppetMaster.muscles[i].props;
					Muscle.Props puppetProp = puppetMaster.muscles[i].props;

					if (prefabJoint && puppetJoint)
					{
						CopyJointValues(puppetJoint, prefabJoint);
					}
					if ((prefabProp != null) && (puppetProp != null))
					{
						CopyPropValues(puppetProp, prefabProp);
					}
					// SETTINGS ALL CHARACTERS MUST SHARE
					CopyPuppetMasterSettings(puppetMaster, prefabPuppetMaster);
				}
			}

			//
			puppetBuilt = true;
		}

		//
		void CopyJointValues(ConfigurableJoint instance, ConfigurableJoint prefab)
		{
			// Only collider shape is copied, not joint limits or drives: the capsule's center,
			// radius, height and axis, and the box's center and size, each only when both objects
			// carry that collider type.
			var instanceCollider = instance.GetComponent<CapsuleCollider>();
			var prefabCollider = prefab.GetComponent<CapsuleCollider>();
			if (instanceCollider && prefabCollider)
			{
				instanceCollider.center = prefabCollider.center;
				instanceCollider.radius = prefabCollider.radius;
				instanceCollider.height = prefabCollider.height;
				instanceCollider.direction = prefabCollider.direction;
			}

			var instanceBox = instance.GetComponent<BoxCollider>();
			var prefabBox = prefab.GetComponent<BoxCollider>();
			if (instanceBox && prefabBox)
			{
				instanceBox.center = prefabBox.center;
				instanceBox.size = prefabBox.size;
			}
		}

		//
		void CopyPropValues(Muscle.Props instance, Muscle.Props prefab)
		{
			instance.group = prefab.group;
			instance.mappingWeight = prefab.mappingWeight;
			instance.pinWeight = prefab.pinWeight;
			instance.muscleWeight = prefab.muscleWeight;
			instance.muscleDamper = prefab.muscleDamper;
			instance.mapPosition = prefab.mapPosition;
		}

		//
		void CopyPuppetMasterSettings(PuppetMaster puppetMaster, PuppetMaster puppetPrefab)
		{
			// Copies the global weights, pinning and collision options so that each built puppet
			// matches the prefab.
			puppetMaster.mappingWeight = puppetPrefab.mappingWeight;
			puppetMaster.pinWeight = puppetPrefab.pinWeight;
			puppetMaster.muscleWeight = puppetPrefab.muscleWeight;
			puppetMaster.muscleSpring = puppetPrefab.muscleSpring;
			puppetMaster.muscleDamper = puppetPrefab.muscleDamper;
			puppetMaster.pinPow = puppetPrefab.pinPow;
			puppetMaster.pinDistanceFalloff = puppetPrefab.pinDistanceFalloff;
			puppetMaster.angularPinning = puppetPrefab.angularPinning;
			puppetMaster.updateJointAnchors = puppetPrefab.updateJointAnchors;
			puppetMaster.supportTranslationAnimation = puppetPrefab.supportTranslationAnimation;
			puppetMaster.angularLimits = puppetPrefab.angularLimits;
			puppetMaster.internalCollisions = puppetPrefab.internalCollisions;
		}

		//
		// UPDATE CYCLE
		//
		public void OnUpdate(float elapsed, BipedSkeletonRuntimeInstance instance, bool disableIK)
        {
			//
			if (fullBodyBipedIK)
			{
				// The full-body position weight switches straight between 0 and 1 here, while
				// per-limb weights are set later in OnLateUpdate.
				float weight = disableIK ? 0 : 1;
				fullBodyBipedIK.solver.SetIKPositionWeight(weight);
			}

			// The first update with usePuppetMaster builds the puppet, and later updates count
			// frames. The counter goes 0, 1, 2, 3 over three updates; the next one sees 3 > 2,
			// turns the puppet object off when disablePuppetMasterUntilDeath is set, and sets
			// puppetMasterDisabled, after which this branch no longer runs.
			if(usePuppetMaster && !puppetBuilt)
            {
				BuildPuppet(instance);
            }
			else if(usePuppetMaster && puppetBuilt && !puppetMasterDisabled)
            {
				//
				if (currFrameCount > disablePuppetMasterAfterFrameCount)
				{
					if (puppetMaster && disablePuppetMasterUntilDeath)
					{
						puppetMaster.gameObject.SetActive(false);
					}
					puppetMasterDisabled = true;
					return;
				}

				//
				currFrameCount++;
			}
		}

		// Puppet Master Settings
		[Header("Puppet Master settings here")]
		[HideInInspector] public PuppetMaster puppetMaster;
		public bool usePuppetMaster = false;
		/// <summary>
		/// BuildPuppet sets this, and nothing shown here clears it.
		/// </summary>
		bool puppetBuilt = false;

		// Note: IK here is overriden to fit the puppet once it comes to life, we need this kept 
		// on when the players not taken any damage (currFrameCount > disablePuppetMasterAfterFrameCount)
		public bool disablePuppetMasterUntilDeath = true;
		int currFrameCount = 0;
		int disablePuppetMasterAfterFrameCount = 2;
		/// <summary>
		/// Once this is true, ActivateRagdoll, ApplyForceToRagdoll and SetRagdollAlive begin to
		/// act.
		/// </summary>
		bool puppetMasterDisabled = false;

		//
		// Prefab with a PuppetMaster in it - we get configurable joint and collider data from this prefab
		[Header("Prefab with a PuppetMaster in it - we get configurable joint and collider data from this prefab")]
		public GameObject fullPuppetPrefab;
		/// <summary>
		/// Layer indices handed to PuppetMaster.SetUp for the character controller and the ragdoll.
		/// </summary>
		const int PuppetMasterCharacterControllerLayer = 9;
		const int PuppetMasterRagdollLayer = 25;

		//
		List<Vector3> debugTargetHistory = new List<Vector3>();
		

		//
		//
		public void OnLateUpdate(float elapsed, BipedSkeletonRuntimeInstance instance, bool disableIK)
        {
			// UPDATE Full Body Biped
			var wantsIK = !disableIK;

			//
			UpdateGrounderIK(elapsed, wantsIK);

			//
			bool hasLimbs = true;

			// Lerp or lock on to target                              
			if (crawlGrounder && crawlGrounder.TargetGrounderIKWeight > 0)
			{
				// While the crawl grounder wants any weight, limb goals are neither eased nor sent
				// to the solver.
				hasLimbs = false;
			}

			// IF we truely want limbs, update the weights and the ik position :)
			if (hasLimbs)
			{
				LerpIKTargets(elapsed);

				foreach (var item in limbs)
				{
					// The solver gets the eased currentValue, forced to 0 when IK is disabled;
					// rotation uses the same weight only for limbs whose last request included
					// rotation.
					float weight = item.target.currentValue;

					if (!wantsIK)
					{
						weight = 0;
					}

					//
					float rotWeight = item.includesRotationIK ? weight : 0.0f;
					BipedIKLerp.HelperSetIKSolver(fullBodyBipedIK, item.target.transform, item.part, weight, rotWeight);
				}
			}

			//
			if(crawlGrounder)
			{
				// Runs after the limb weights are set, so whatever the crawl grounder writes to
				// the solver comes last.
				crawlGrounder.SetIKSolver(instance);
			}

			//
			// animatePhysics allows us to run IK limbs at higher framerates than our 60Hz animations.
			// Used for Bala especially, to reduce the choppiness of the animations.
			//
			if(animatePhysicsInUse)
            {
				if (updateFrame)
				{
					updateFrame = false;
					for (int i = 0; i < finalIKcomponents.Length; i++)
					{
						// Solvers are updated in the list order of finalIKcomponents.
						finalIKcomponents[i].GetIKSolver().Update();
					}
				}
			}
		}

		//
		void LerpIKTargets(float elapsed)
		{
			foreach (var item in limbs)
			{
				IkLimbState limbState = LimbState(item.part);

				// test if we have a new target
				Transform target = limbState.targetTransform;
				if (target)
				{
					// untested!
					float targetValue = item.target.TargetValue;
					// A pull target's pose is read here during the late update and converted using
					// the requested weight, so a weight of 0 leaves the stored goal unchanged.
					ConvertPositionRotationToLocalSpace(limbState, target.position, targetValue, target.rotation, targetValue);
					limbState.targetTransform = null;
				}
				// With ikLockOnPeriod at 0.25 and 60 Hz frames, about 15 eased frames pass before
				// the goal is copied outright; a new owner, or a current weight of 0 when a
				// request arrives, restarts this.
				limbState.timeUnderCurrentOwner += elapsed;
				if (!limbState.lockedOn &&
					limbState.timeUnderCurrentOwner >= ikLockOnPeriod)
				{
					limbState.lockedOn = true;
				}

				//
				if (limbState.lockedOn)
				{
					// locked on - follow the target directly
					item.target.transform.localPosition = limbState.targetLocalPosition;
					item.target.transform.localRotation = limbState.targetLocalRotation;
				}
				else
				{
					// otherwise some lerping is required :)
					item.target.transform.localPosition = Vector3.MoveTowards(item.target.transform.localPosition, limbState.targetLocalPosition, ikLerpRatePosition * elapsed);
					item.target.transform.localRotation = Quaternion.RotateTowards(item.target.transform.localRotation, limbState.targetLocalRotation, ikLerpRateRotation * elapsed);
				}
			}
		}

		//////////////////////////////////////
		//
		// Set Positional IK from object in scene
		//
		public void SetIK(BipedIKSceneData data, GameObject owner)
		{
			// ignore rotation? easy (this is mostly pull animations)
			if(data.ignoreRotation)
			{
                SetPositionalIK(data.part, data.weight, data.transform.position, owner);
            }
			else
            {
				SetPositionalRotationalIK(data.part, data.weight, data.transform, owner);
			}
		}

		//
		IkLimbState LimbState(BipedIKLerp.eIKPart part)
		{
			// Indexes by the part's integer value and throws if that value is past the end of the
			// state list.
			return limbStates[(int)part];
		}
		
		//
		void ConvertPositionRotationToLocalSpace(IkLimbState limbState, Vector3 position, float positionWeight, Quaternion rotation, float rotationWeight)
		{
			// The goal's offset from this object is rotated by the inverse rotation; with identity
			// rotation, world (0,1,2) and this object at (0,0,1) give (0,1,1). A weight of 0 or
			// less leaves that stored part unchanged, which is how position-only requests keep the
			// previous goal rotation.
			var inverseRot = Quaternion.Inverse(transform.rotation);
			if (positionWeight > 0)
			{
				limbState.targetLocalPosition = inverseRot * (position - transform.position);
			}
			if(rotationWeight > 0)
            {
				limbState.targetLocalRotation = inverseRot * rotation;
			}
		}

		//
		void SetLimbStateTarget(LimbData item, Vector3 position, float positionWeight, Quaternion rotation, float rotationWeight, GameObject owner, Transform ikTarget)
        {
			// rig specific test clip Y, scriptable object would be better
			if (TestClipY != -1)
			{
				// Raises the goal's height to at least TestClipY, and the value -1 turns this off;
				// with TestClipY at 0, a goal at y = -0.2 becomes 0.
				position.y = Mathf.Max(position.y, TestClipY);
			}

			//
			IkLimbState limbState = LimbState(item.part);

			// test if we have a new owner
			if (limbState.currentOwner != owner || limbState.currentOwnerName != owner.name)
			{
				// owner.name is read here, so owner must not be null.
				limbState.timeUnderCurrentOwner = 0;
				limbState.currentOwner = owner;
				limbState.currentOwnerName = owner.name;
				limbState.lockedOn = false;
			}

			// reset state on 0
			if (item.target.currentValue == 0.0f)
			{
				// When the limb's current weight is 0, the IK target jumps to the new goal's world
				// pose so the fade-in starts there, and ownership and lock-on are reset.
				item.target.transform.position = position;
				item.target.transform.rotation = rotation;
				limbState.timeUnderCurrentOwner = 0;
				limbState.currentOwner = null;
				limbState.lockedOn = false;
			}

			// transform to local space now otherwise we wont catch player turns.
			ConvertPositionRotationToLocalSpace(limbState, position, positionWeight, rotation, rotationWeight);
			// Non-null only for pull requests, so any other request clears a pull target left by
			// an earlier one.
			limbState.targetTransform = ikTarget;
		}

		//
		//
		public void SetPositionalIK(BipedIKLerp.eIKPart part, float weight, Vector3 position, GameObject owner)
		{
			// Only the first entry with a matching part is updated, and a request for a part with
			// no entry is ignored.
			foreach (var item in limbs)
			{
				if (item.part == part)
				{
					item.setThisFrame = true;
					item.target.TargetValue = weight;
					item.includesRotationIK = false;

					// A rotation weight of 0 leaves the stored goal rotation as it was.
					SetLimbStateTarget(item, position, weight, Quaternion.identity, 0.0f, owner, null);
					return;
				}
			}
		}

		//
		//
		public void SetPositionalRotationalIK(BipedIKLerp.eIKPart part, float weight, Vector3 position, Quaternion rotation, GameObject owner)
		{
			foreach (var item in limbs)
			{
				if (item.part == part)
				{
					item.setThisFrame = true;
					item.target.TargetValue = weight;
					item.includesRotationIK = true;

					SetLimbStateTarget(item, position, weight, rotation, weight, owner, null);

					return;
				}
			}
		}

		//
		//
		public void SetPositionalRotationalIK(BipedIKLerp.eIKPart part, float weight, Transform target, GameObject owner)
		{
			// The transform's pose is read once here, so later motion is picked up only if this is
			// called again, unlike SetPullTransformIK.
			SetPositionalRotationalIK(part, weight, target.position, target.rotation, owner);
		}

		//
		//
		public void SetPullTransformIK(BipedIKLerp.eIKPart part, float weight, Transform target, GameObject owner)
		{
			foreach (var item in limbs)
			{
				if (item.part == part)
				{
					item.setThisFrame = true;
					item.target.TargetValue = weight;
					item.includesRotationIK = true;

					// Passing the transform as ikTarget makes LerpIKTargets read its pose again in
					// the late update.
					SetLimbStateTarget(item, target.position, weight, target.rotation, weight, owner, target);

					return;
				}
			}
		}

		//////////////////////////////////////
		//
		// DEBUI MANAGER :)
		//
		public void OnDebugRender(BipedSkeletonRuntimeInstance instance)
		{
			if (!HelperEditorSettings.DebugShowIK)
			{
				return;
			}

			// do the skeleton
			instance.DebugDrawSkeleton(Color.white);

			// do all Ik points
			foreach (var item in limbs)
			{
				// Only limbs with weight above 0 are drawn: an arrow from the current IK target to
				// the stored goal, turned back into world space.
				if (item.target.currentValue > 0f)
				{
					// direction
					DebugManager.DrawArrow(
					item.target.transform.position,
					transform.rotation * LimbState(item.part).targetLocalPosition + transform.position, Color.green);

					// Draw item with rotation!!
					GlobalEditorSettings.FindIKEditorInfo(item.part).drawing.OnDraw(item.target.transform, 1f, 1f);
				}
			}
		}

		////////////////////////////////////////////////////////////////////////////////////////////////
		//
		// Should move to biped-specific:
		//
		public void SetFootIK(bool wantActive, float distanceFromFloor)
		{
			// hack on initial load - don't grounder!
			float positionWeight = 0f;
			// With maxHeightForGrounderIk at 0.25 and a distance of 0.1, the weight is 1 - 0.1 /
			// 0.25 = 0.6; at 0.25 or above, or when not wanted, it is 0, and negative distances
			// exceed 1 until the clamp brings them to 1.
			if (wantActive && distanceFromFloor < maxHeightForGrounderIk)
			{
				positionWeight = 1f - (distanceFromFloor / maxHeightForGrounderIk);
			}
			targetGrounderIKWeight = Mathf.Clamp(positionWeight, 0, 1);
		}

		//
		//
		void UpdateGrounderIK(float elapsed, bool ikAllowed)
		{
			float targetWeight = targetGrounderIKWeight;

			// We rely upon "EntityComponentIKManagerBiped.HelperUpdateFoot" to set Allow IK false when attached to an Entity such as a Glider Wing.
			// also use manager animate flag check
			if (!ikAllowed)
			{
				targetWeight = 0;
			}

			// lerpout or lerpin
			float rate = (currentGrounderIKWeight < targetWeight) ? grounderIKOnRate : grounderIKOffRate;

			//
			currentGrounderIKWeight = Mathf.MoveTowards(currentGrounderIKWeight, targetWeight, rate * elapsed);

			if (grounderFBBIK)
			{
				grounderFBBIK.weight = currentGrounderIKWeight;
			}
		}

		//
		// Getter for context
		//
        public bool IsEnabled { get { return enabled && gameObject.activeInHierarchy; } }

		//
		bool updateFrame = false;
    }
}
