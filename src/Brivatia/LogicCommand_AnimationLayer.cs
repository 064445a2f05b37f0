/*
 * Logic action that sets one layer state and weight on the EntityComponentAnimationLayers found on
 * or under a resolved character, then finishes at once.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_AnimationLayer : LogicCommand_Action
	{
		public GameObject character;

		[Tooltip("Or character entity with named reference")]
		public NamedReference namedReference;
		public EntityComponentAnimationLayers.eState animLayer;
		[Range(0f, 1f)]
		public float weight;

		public override bool DoneExecuting()
		{
			Transform transf = null;

			if (character)
			{
				transf = character.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>();
			}

			// When namedReference is set, its result replaces the character's, even if it resolves
			// to nothing.
			if (namedReference)
			{
				transf = namedReference.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>();
			}

			// Nothing happens when no transform or no layer component is found.
			if (transf)
			{
				EntityComponentAnimationLayers animLayers = transf.GetComponentInChildren<EntityComponentAnimationLayers>();
				if (animLayers)
				{
					animLayers.SetState(animLayer, weight);
				}
			}
			return true;
		}
	}
}
