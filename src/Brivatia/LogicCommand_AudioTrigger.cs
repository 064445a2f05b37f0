/*
 * Logic action that starts or stops an AudioEvent, or waits for it to end through the event's
 * eventEnded callback. The AudioEvent is exchanged with the base class as its single cross-scene
 * data component, and EnsureRuntimeDataIsValid refreshes it before each run. In Wait mode the
 * handler is subscribed once, and the command stays pending until OnEventEnded sets hasEventEnded.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_AudioTrigger : LogicCommand_Action
	{
		public enum Action
		{
			Play,
			Stop,
			Wait,
		}

		public AudioEvent audioEvent;
		public Action action = Action.Play;

		private bool callbackAttached = false;
		private bool hasEventEnded = false;

		protected override eCSRDataStyle CSRDataStyle => eCSRDataStyle.SingleComponent;

		protected override Component GetCSRDataComponent()
		{
			return audioEvent;
		}
		protected override void SetCSRDataComponent(Component component)
		{
			audioEvent = component ? component.gameObject.GetComponent<AudioEvent>() : null;
		}

		public override bool DoneExecuting()
		{
			base.DoneExecuting();
			EnsureRuntimeDataIsValid();
			if (audioEvent == null)
			{
				// With no AudioEvent, the command completes without doing anything.
				return true;
			}

			switch(action)
			{
				case Action.Play:
					audioEvent.PostStartEvent();
					break;
				case Action.Stop:
					audioEvent.PostStopEvent();
					break;
				case Action.Wait:
				{
					if (!callbackAttached)
					{
						audioEvent.eventEnded += OnEventEnded;
						callbackAttached = true;
					}

					// Both flags are cleared once the wait completes, so a reused command waits again.
					if (hasEventEnded)
					{
						callbackAttached = false;
						hasEventEnded = false;
						return true;
					}
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The handler unsubscribes itself, so each wait receives at most one end notification.
		/// </summary>
		void OnEventEnded()
		{
			audioEvent.eventEnded -= OnEventEnded;
			hasEventEnded = true;
		}

		public override string DebugTextInfo()
		{
			string debugString = string.Empty;
			if (audioEvent == null)
			{
				debugString = "<color=red>ERROR: Audio Event cannot be empty</color>";
			}
			else
			{
				switch (action)
				{
					case Action.Play:
						debugString = "Start <color=yellow>" + audioEvent.startEvent.Name + "</color>";
						break;

					case Action.Stop:
						debugString = "Stop <color=yellow>" + audioEvent.startEvent.Name + "</color>";
						break;

					case Action.Wait:
					{
						// The wait depends on eventEnded firing, so the debug text reports an
						// error when callbackOnEnd is off.
						if (audioEvent.callbackOnEnd)
						{
							debugString = "Wait for <color=yellow>" + audioEvent.startEvent.Name+ "</color> to end";
						}
						else
						{
							debugString = "<color=red>ERROR: Waiting on AudioEvent to finish but Callback On End isn't set!</color>";
						}

						break;
					}
				}
			}

			return debugString;
		}
	}
}
