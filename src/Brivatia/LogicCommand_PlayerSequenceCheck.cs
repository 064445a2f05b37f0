/*
 * Waits for the player to say a given communication sequence or one of a list of alternatives. The
 * first DoneExecuting call subscribes to CommunicationSequenceManager.OnValidPlayerSequence. The
 * handler sets done when a reported list ends with a watched sequence, and later polls return that
 * flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_PlayerSequenceCheck : LogicCommand_Condition
	{
		[Header("Single sequence")]
		public CommunicationSequence sequence;

		[Header("Any other sequences that will trigger this?")]
		public List<CommunicationSequence> otherSeqeuncesToCheck;

		/// <summary>
		/// Set after the first subscription so the handler is added only once.
		/// </summary>
		private bool init;

		private bool done;

		public override bool DoneExecuting()
		{
			if (!init)
			{
				CommunicationSequenceManager.OnValidPlayerSequence += OnPlayerSequence;

				init = true;
			}

			return done;
		}
		
		private void OnPlayerSequence(List<CommunicationSequence> sequences, bool sentenceComplete)
		{
			if (sequences.Count > 0)
			{
				// Only the last entry of the reported list is compared; earlier entries are
				// ignored.
				CommunicationSequence lastSequence = sequences[sequences.Count - 1];

				if (sequence == lastSequence)
				{
					// done is set here and never cleared, so after a match the condition stays
					// complete.
					done = true;
				}

				for (int i = 0; i < otherSeqeuncesToCheck.Count; i++)
				{
					if (otherSeqeuncesToCheck[i] == lastSequence)
					{
						done = true;
					}
				}
			}

			// Logs when done is true and the communications debug setting is on.
			if (done && HelperEditorSettings.DebugShowCommunications)
			{
				string message = string.Format("LogicCommand_PlayerSequenceCheck complete");

				DebugManager.PostMessage(message);
				Debug.Log(message);
			}
		}

		public override string DebugTextInfo()
		{
			if (sequence)
			{
				string outString = "Wait for player to say <color=yellow>" + sequence.name + "</color>";
				// Each alternative sequence is appended as an extra " or " clause.
				for(int i = 0; i < otherSeqeuncesToCheck.Count; i++)
				{
					outString += " or <color=yellow>" + otherSeqeuncesToCheck[i].name + "</color>";
				}
				return outString;
			}

			return "<color=red>SEQUENCE FIELD CAN'T BE EMPTY</color>";
		}
	}
}
