/*
 * Scripted logic step that waits for a timeline signal. Each poll registers a callback under this
 * command's GUID, and the step completes once that callback has fired.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Serialization;

namespace brivatia {
	public class LogicCommand_TimelineSignalReceiver : LogicCommand_Action {
		public enum Action {
			Start,
			Stop,
			WaitForFinish
		}

		public SignalAsset m_Signal;
		/// <summary>
		/// SignalFired sets this and nothing here clears it, so once the signal fires the step
		/// stays completed.
		/// </summary>
		bool m_ReactionTriggered;

		public override bool DoneExecuting() {
			TimelineSignalManager.RegisterSignal(GUID, m_Signal, SignalFired);
			return m_ReactionTriggered;
		}

		void SignalFired() {
			m_ReactionTriggered = true;
		}
	}
}
