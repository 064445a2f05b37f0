/*
 * Contract for events that update state, reset to start or end, and complete.
 */
using UnityEngine;

namespace brivatia
{
	public interface IGameEvent
	{
		void UpdateGameEventState();

		void SetToStartState();

		void SetToEndState();

		void Complete();
	}
}
