/*
 * Drives inverse kinematics for a four-legged entity: it aims the look at a point of interest, and
 * it keeps the feet on the ground through a quadruped grounder fed by one CCD solver per leg. On
 * owner initialisation it finds the owner's mover and look-at components and takes the head bone
 * as the point others look at. It then either turns the grounder and leg solvers off or wires
 * skeleton bones into them. Each update mirrors the global debug IK switch, reapplies any forced
 * look target, then moves the foot targets onto the floor and weights the grounder by slope. Late
 * update records pre-IK skeleton data, and UpdateGrounder queries pre-IK bone positions from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class EntityComponentIKManagerDog : EntityComponentIKManagerBase
	{
		[Header("How quickly we look at things")]
		public float _onOffPeriod = 0.5f;
		[Header("Prevent looking and breaking our neck")]
		public float preventLookWhenAngleGreaterThanThis = 80f;
		[Header("Where we look from etc")]
		public BipedSkeletonDefinition.eBone lookSensorBonePosition = BipedSkeletonDefinition.eBone.Head;
		[Header("Use this to make the lookSensorBonePosition forward to point where it is looking - ideally should not be needed")]
		public Transform lookSensorBodgeRotation;
		[Header("Grounder Bone Setup")]
		public bool useGrounder = true;
		public BipedSkeletonDefinition.eBone characterRoot = BipedSkeletonDefinition.eBone.Root;
		public BipedSkeletonDefinition.eBone pelvis = BipedSkeletonDefinition.eBone.Hips;
		public BipedSkeletonDefinition.eBone head = BipedSkeletonDefinition.eBone.Head;
		public BipedSkeletonDefinition.eBone lastSpineBone = BipedSkeletonDefinition.eBone.Spine6;

		[Header("Aim is used for making Dog look at POI")]
		public RootMotion.FinalIK.AimIK aimIK;

		/// <summary>
		/// Paired by index: legsIK[i] and footTargets[i] belong to the bone list GetLegBones(i)
		/// returns, with 0 front-left, 1 front-right, 2 rear-left and 3 rear-right.
		/// </summary>
		public List<RootMotion.FinalIK.CCDIK> legsIK;
		public List<BipedSkeletonDefinition.eBone> legFL;
		public List<BipedSkeletonDefinition.eBone> legFR;
		public List<BipedSkeletonDefinition.eBone> legRL;
		public List<BipedSkeletonDefinition.eBone> legRR;
		public List<Transform> footTargets;

		private Transform currentTarget;

		private RootMotion.FinalIK.GrounderQuadruped grounderQuadruped;
		private Utils.DetectFloorData detectFloorData;

		private EntityComponentSimpleMover simpleMover;
		private EntityComponentLookAt entityComponentLookAt;

		/// <summary>
		/// Last seen value of the global debug flag; starting false means nothing is toggled until
		/// the flag first turns on.
		/// </summary>
		private bool debugIKDisabled = false;

		//--------------------------------------------------------------------------------
		public void SetIKLookEnabled(bool enabled)
		{
			if (entityComponentLookAt)
			{
				entityComponentLookAt.SetIKLookEnabled(enabled);
			}
		}

		//--------------------------------------------------------------------------------
		public Vector3 LookCentre
		{
			get
			{
				// Falls back to the entity's own position when no head bone was found at
				// initialisation.
				if (MyLookAtMeTransform == null)
				{
					return transform.position;
				}
				return MyLookAtMeTransform.position;
			}
		}

		//--------------------------------------------------------------------------------
		public void SetLookTarget(Transform target)
		{
			// A null target sends no look request but still clears currentTarget.
			if (target != null)
			{
				lookAt.ForceOverrideLookTargetObject = target.gameObject;
				lookAt.RequestLookAtTarget(target.gameObject, 1.0f);
				lookAt.lookActiveTargetObject.transform.position = target.position;
			}

			this.currentTarget = target;
		}

		//--------------------------------------------------------------------------------
		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);

			// deliberately get as far up the tree as possible as there might be multiple instances of these
			simpleMover = owner.GetEntityComponent<EntityComponentSimpleMover>();
			// deliberately get as far up the tree as possible as there might be multiple instances of these
			entityComponentLookAt = owner.GetEntityComponent<EntityComponentLookAt>();

			// Built once here and reused for every floor probe in UpdateGrounder.
			detectFloorData = new Utils.DetectFloorData(0.1f, 0.5f, (int)AppManagerSomerville.singleton.gameSettings.defaultGroundLayerMask);

			GameObject GO = this.bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Head);
			if (GO)
			{
				this.MyLookAtMeTransform = GO.transform;
			}

			grounderQuadruped = this.gameObject.GetComponentInChildren<RootMotion.FinalIK.GrounderQuadruped>();
			if (grounderQuadruped)
			{
				// The leg solvers are switched off with the grounder, and the field is nulled so
				// UpdateGrounder returns early. The return also skips SetupGrounder.
				if (!useGrounder)
				{
					grounderQuadruped.enabled = false;
					for (int i = 0; i < legsIK.Count; ++i)
					{
						legsIK[i].enabled = false;
					}
					grounderQuadruped = null;
					return;
				}

				SetupGrounder();
			}
		}

		//--------------------------------------------------------------------------------
		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			// Acts only when the flag changes, so components are toggled once per change rather
			// than forced every frame.
			if (debugIKDisabled != HelperEditorSettings.DebugDisableAllIK)
			{
				debugIKDisabled = HelperEditorSettings.DebugDisableAllIK;
				bool on = !debugIKDisabled;
				if (aimIK)
				{
					aimIK.enabled = on;
				}

				for (int i = 0; i < legsIK.Count; ++i)
				{
					legsIK[i].enabled = on;
				}

				if (grounderQuadruped)
				{
					grounderQuadruped.enabled = on;
				}
			}

			if (ForceOverrideLookTargetObject)
			{
				SetLookTarget(ForceOverrideLookTargetObject.transform);
			}

			UpdateGrounder(elapsed);
		}

		//--------------------------------------------------------------------------------
		public override void OnLateUpdate(float elapsed)
		{
			base.OnLateUpdate(elapsed);

			bipedSkeletonInstance.RecordPreIKSkeletonData();
		}

		//--------------------------------------------------------------------------------
		List<BipedSkeletonDefinition.eBone> GetLegBones(int legIndex)
		{
			// Any index other than 1, 2 or 3, including 0, gives the front-left list.
			List<BipedSkeletonDefinition.eBone> legsBones = this.legFL;
			if (legIndex == 1)
			{
				legsBones = this.legFR;
			}
			else if (legIndex == 2)
			{
				legsBones = this.legRL;
			}
			else if (legIndex == 3)
			{
				legsBones = this.legRR;
			}

			return legsBones;
		}

		//--------------------------------------------------------------------------------
		void SetupGrounder()
		{    
			var bone = bipedSkeletonInstance.GetBone(characterRoot);
			if(bone)
			{
				grounderQuadruped.characterRoot = bone.transform;
			}
				
			bone = bipedSkeletonInstance.GetBone(pelvis);
			if(bone)
			{
				grounderQuadruped.pelvis = bone.transform;
			}

			bone = bipedSkeletonInstance.GetBone(head);
			if(bone)
			{
				grounderQuadruped.head = bone.transform;
			}

			bone = bipedSkeletonInstance.GetBone(lastSpineBone);
			if(bone)
			{
				grounderQuadruped.lastSpineBone = bone.transform;
			}
				
			// Runs over legsIK.Count, so GetLegBones and footTargets must cover every solver
			// index. Found bones are appended to the solver in list order, and bones the skeleton
			// lacks are skipped.
			for (int i = 0; i < legsIK.Count; ++i)
			{
				List<BipedSkeletonDefinition.eBone> legBones = GetLegBones(i);
				for (int j = 0; j < legBones.Count; ++j)
				{
					bone = bipedSkeletonInstance.GetBone(legBones[j]);
					if (bone)
					{
						legsIK[i].solver.AddBone(bone.transform);
						legsIK[i].solver.target = footTargets[i];
					}
				}
			}

			// The grounder is enabled only after the root, spine and leg solvers are wired.
			grounderQuadruped.enabled = true;
		}

		//--------------------------------------------------------------------------------
		void UpdateGrounder(float elapsed)
		{
			if (!grounderQuadruped)
			{
				return;
			}
				
			Vector3 bonePosPre = Vector3.zero;

			for (int i = 0; i < footTargets.Count; ++i)
			{
				List<BipedSkeletonDefinition.eBone> legBones = GetLegBones(i);
				// The last bone in each leg list is treated as the foot. When no pre-IK position
				// is returned, that target keeps its previous position.
				if (bipedSkeletonInstance.GetBonePreIK(legBones[legBones.Count - 1], ref bonePosPre))
				{

					// When no floor is detected, the foot target keeps the pre-IK height.
					if (Utils.DetectFloor(bonePosPre, out float floorHeight, detectFloorData))
					{
						bonePosPre.y = floorHeight;
					}

					footTargets[i].position = bonePosPre;
				}
			}

			// The front-left to front-right slope counts double, and it is compared with the
			// front-left to rear-left slope. For example, a 6 degree side slope becomes 12, and
			// with a 9 degree lengthwise slope the larger value, 12, goes into RangeToRange with
			// the bounds 5 to 15 and 0 to 0.4.
			var inclineGrndFrntRow = Mathf.Abs(CalcIncline(footTargets[0].position, footTargets[1].position)) * 2f;
			var inclineGrndLeftRght = Mathf.Abs(CalcIncline(footTargets[0].position, footTargets[2].position));
			var terrainIncline = Mathf.Abs(Mathf.Max(inclineGrndFrntRow, inclineGrndLeftRght));
			var grounderWeight = Utils.RangeToRange(terrainIncline, 5f, 15f, 0f, 0.4f);
			grounderQuadruped.weight = grounderWeight;
		}

		//--------------------------------------------------------------------------------
		float CalcIncline(Vector3 plane1, Vector3 plane2)
		{
			// The horizontal offset is folded into z as its length and x is zeroed, so the angle
			// is the slope whatever the direction on the ground. For example, a difference of (0,
			// 1, 1) gives -45 degrees about the right axis, and callers take the absolute value.
			var a = plane1 - plane2;
			a.z = Mathf.Sqrt(a.x * a.x + a.z * a.z);
			a.x = 0f;
			return Vector3.SignedAngle(Vector3.forward, a, Vector3.right);
		}
	}
}
