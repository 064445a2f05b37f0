/*
 * Scripted logic step that drives a sequence controller. It either requests start or stop and
 * completes at once, or waits until the sequence has been triggered or skipped and is no longer
 * playing. EndState requests a start for Start and a skip for every other action.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Serialization;

namespace brivatia {
	public class LogicCommand_TimelineTrigger : LogicCommand_Action {
		public enum Action {
			Start,
			Stop,
			WaitTillFinished,
			WaitTillFinished_IgnoreHolding
		}

		[AddButton(AddTo.NewChild)] public BrivatiaSequenceController m_SequenceController;
		public Action action;

		public override bool DoneExecuting() {
			// An empty controller completes the step immediately, so the step never blocks.
			if(!m_SequenceController) {
				return true;
			}

			switch(action) {
				case Action.Start:
					m_SequenceController.RequestStartPlaying();
					return true;
				case Action.Stop:
					m_SequenceController.RequestStopPlaying();
					return true;
				case Action.WaitTillFinished: return m_SequenceController.HasBeenTriggeredOrSkippedAndIsNoLongerPlaying;
				case Action.WaitTillFinished_IgnoreHolding: return m_SequenceController.HasBeenTriggeredOrSkippedAndIsNoLongerPlaying_IgnoreHolding;
				// Unknown action values report not done.
				default: return false;
			}
		}

		public override void EndState() {
			Debug.Log($"Timeline EndState - {m_SequenceController.name} {action}");

			switch(action) {
				case Action.Start:
					m_SequenceController.RequestStartPlaying();
					break;
				case Action.Stop:
				// Stop and both wait actions all end by requesting a skip.
				case Action.WaitTillFinished:
				case Action.WaitTillFinished_IgnoreHolding:
					m_SequenceController.RequestSkipSequence();
					break;
			}
		}

		public override string DebugTextInfo() {
			var text = "";
			if(m_SequenceController) {
				switch(action) {
					case Action.Start:
						text += "Start ";
						break;
					case Action.Stop:
						text += "Stop ";
						break;
					case Action.WaitTillFinished:
						text += "WaitTillFinished ";
						break;
					case Action.WaitTillFinished_IgnoreHolding:
						text += "WaitTillFinished_IgnoreHolding ";
						break;
				}

				// The label shows the playable director's name, not the controller's.
				text += "<color=yellow>" + m_SequenceController.OurPlayableDirector.name + "</color>"; 
			} else {
				text += "<color=red>ERROR: Sequence controller cannot be empty</color>";
			}

			return text;
		}
	}
}
