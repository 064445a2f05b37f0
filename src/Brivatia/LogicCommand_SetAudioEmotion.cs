/*
 * Sets an audio emotion on the character's EntityComponentAudioEmotion and completes immediately.
 * If no character is set or it does not resolve, nothing changes.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_SetAudioEmotion : LogicCommand_Action
	{
		public GameObject character;
		public AudioEmotion emotion;

		public override bool DoneExecuting()
		{
			Transform emotionTarget = null;
			
			if (character)
			{
				emotionTarget = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(character, false);
			}
			
			if(emotionTarget)
			{
				// The resolved target must have an EntityComponentAudioEmotion in its children.
				emotionTarget.GetComponentInChildren<EntityComponentAudioEmotion>().SetEmotion(emotion);
			}

			return true;
		}
		
		public override string DebugTextInfo()
		{
			if(!character) return "<color=red>ERROR: Character cannot be empty</color>";

			return $"Set <color=yellow>{character.name}</color>'s Audio Emotion to <color=yellow>{emotion.ToString()}</color>";
		}
	}
}
