/*
 * Each frame after animation, this makes two resolved biped entities hold hands when the entities
 * are within maxDistance of each other. It reads both entities' pre-IK hand positions and picks
 * whichever left/right pairing has the closer hands. It then drives that pair of hands toward
 * their shared midpoint. Both possible pairings are written to the IK managers every frame, one at
 * weight 1 and the other at weight 0, so the unused pair is switched off; when no pairing is
 * chosen, both get weight 0.
 */
using UnityEngine;
namespace brivatia
{
	public class IKHandHold : MonoBehaviour
	{
		public Object entityA;
		public Object entityB;
		public float maxDistance = 1.0f;
		/// <summary>
		/// These hold the last computed midpoint for each pairing and persist between frames, so
		/// the weight-0 calls made while out of range still pass the most recent position.
		/// </summary>
		private Vector3 currentHandHoldPositionLR = Vector3.zero;
		private Vector3 currentHandHoldPositionRL = Vector3.zero;
		public Transform leftHandRotationOffset;
		public Transform rightHandRotationOffset;

		private enum eStyle
		{
			None,
			LeftRight,
			RightLeft
		}
		private void LateUpdate()
		{
			EntityBase entityBaseA = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId <EntityBase>(this.entityA, false);
			EntityBase entityBaseB = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(this.entityB, false);
			if (entityBaseA && entityBaseB)
			{
				eStyle style = eStyle.None;

				EntityComponentIKManagerBiped ikManagerA = entityBaseA.GetEntityComponent<EntityComponentIKManagerBiped>();
				EntityComponentIKManagerBiped ikManagerB = entityBaseB.GetEntityComponent<EntityComponentIKManagerBiped>();
				if (ikManagerA && ikManagerB)
				{
					// This compares the squared distance between the entities themselves, not
					// their hands; a maxDistance of 1.0 gives a squared threshold of 1.0.
					if (((entityBaseA.WorldPosition - entityBaseB.WorldPosition).sqrMagnitude) < (maxDistance * maxDistance))
					{
						Vector3 targetHandLocationAL = Vector3.zero;
						Vector3 targetHandLocationBR = Vector3.zero;
						// A value of -1 marks a pairing whose hands could not be read, since a
						// real squared length is never negative.
						float squaredDistanceLR = -1.0f;
						float squaredDistanceRL = -1.0f;

						// Check
						if ( ikManagerA.bipedSkeletonInstance.GetBonePreIK(BipedSkeletonDefinition.eBone.LeftHand, ref targetHandLocationAL)
							&& ikManagerB.bipedSkeletonInstance.GetBonePreIK(BipedSkeletonDefinition.eBone.RightHand, ref targetHandLocationBR) )
						{
							squaredDistanceLR = (targetHandLocationAL - targetHandLocationBR).sqrMagnitude;
							this.currentHandHoldPositionLR = (targetHandLocationAL + targetHandLocationBR) * 0.5f;
							style = eStyle.LeftRight;
						}

						// Both locals are reused here: AL now holds A's right hand and BR holds
						// B's left hand.
						if (ikManagerB.bipedSkeletonInstance.GetBonePreIK(BipedSkeletonDefinition.eBone.LeftHand, ref targetHandLocationBR)
							&& ikManagerA.bipedSkeletonInstance.GetBonePreIK(BipedSkeletonDefinition.eBone.RightHand, ref targetHandLocationAL))
						{
							squaredDistanceRL = (targetHandLocationAL - targetHandLocationBR).sqrMagnitude;
							this.currentHandHoldPositionRL = (targetHandLocationAL + targetHandLocationBR) * 0.5f;
							style = eStyle.RightLeft;
						}

						// When both pairings were measured, the closer one wins: LR at 0.16
						// against RL at 0.36 picks LeftRight. If only one pairing was measured,
						// the style set above stands.
						if ((squaredDistanceLR != -1.0f) && (squaredDistanceRL != -1.0f))
						{
							style = squaredDistanceLR < squaredDistanceRL ? eStyle.LeftRight : eStyle.RightLeft;
						}
					}

					{
						float lrWeight = (style == eStyle.LeftRight) ? 1.0f : 0.0f;
						ikManagerA.bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.LeftHand, lrWeight, this.currentHandHoldPositionLR, entityBaseA.WorldRotation * this.leftHandRotationOffset.transform.localRotation, entityBaseA.gameObject);
						ikManagerB.bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.RightHand, lrWeight, this.currentHandHoldPositionLR, entityBaseB.WorldRotation * this.rightHandRotationOffset.transform.localRotation, entityBaseB.gameObject);
						
						float rlWeight = (style == eStyle.RightLeft) ? 1.0f : 0.0f;
						ikManagerB.bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.LeftHand, rlWeight, this.currentHandHoldPositionRL, entityBaseB.WorldRotation * this.leftHandRotationOffset.transform.localRotation, entityBaseB.gameObject);
						ikManagerA.bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.RightHand, rlWeight, this.currentHandHoldPositionRL, entityBaseA.WorldRotation * this.rightHandRotationOffset.transform.localRotation, entityBaseA.gameObject);
					}
				}
			}
		}
	}
}
