/*
 * A lazily created singleton that passes the command of an input combo to every registered
 * CommunicationReceiver, along with the sending transform.
 */
namespace brivatia
{
	using System.Collections.Generic;
	using UnityEngine;

	public class PROTO_CommunicationManager
	{
		public enum Command
		{
			None,
			Activate,
			MoveForward,
			Stop,
			TurnAround,
			ComeToMe
		}

		private static PROTO_CommunicationManager instance;
		public static PROTO_CommunicationManager Instance => instance ?? (instance = new PROTO_CommunicationManager());

		public static void Register(bool register, CommunicationReceiver receiver) => Instance._Register(register, receiver);

		private void _Register(bool register, CommunicationReceiver receiver)
		{
			// Registering twice, or unregistering a receiver that isn't present, does nothing.
			if (register)
			{
				if (!receivers.Contains(receiver))
					receivers.Add(receiver);
			}
			else if (receivers.Contains(receiver))
				receivers.Remove(receiver);
		}

		public static void SendCombo(GameInputCombo combo, Transform source) => Instance._SendCombo(combo, source);

		private void _SendCombo(GameInputCombo combo, Transform source)
		{
			// Receivers must not register or unregister from inside SendCommand, because changing
			// a List during foreach throws.
			foreach (var receiver in receivers)
				receiver.SendCommand(combo.communicationCommand, source);
		}

		private List<CommunicationReceiver> receivers = new();
	}
}
