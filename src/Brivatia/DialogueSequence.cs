/*
 * Asset describing one dialogue step: a player trigger, speaker sequences and answers. Each answer
 * holds reply sequences, a linked question, a response and an event.
 */
using Brivatia.Foundation;
using System;
using UnityEngine;

namespace brivatia
{
	public class DialogueSequence : ScriptableObject
	{
		[Serializable]
		public struct Answer
		{
			public CommunicationSequence[] replySequences;
			public DialogueSequence questionLink;
			public CommunicationSequence response;
			public EventData m_event;

			/// <summary>
			/// Wraps each reply's debug info in angle brackets, so two replies give
			/// "&lt;a&gt;&lt;b&gt;"; an empty array gives "".
			/// </summary>
			public string GetAsDebugString()
			{
	            string debugText = "";
	            for (int i = 0; i < replySequences.Length; i++)
	            {
	                string sequenceDebug = replySequences[i].GetAsDebugInfo();
					debugText += $"<{sequenceDebug}>";
	            }

				return debugText;
	        }
		}

		public bool singleUseSequence;

		public CommunicationSequence playerTrigger;
		public CommunicationSequence[] speakerSequences;
		public Answer[] answers;

	}
}
