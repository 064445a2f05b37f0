/*
 * Contract exposing a float value, a receiver membership test, field serial and display names, and
 * an outline colour.
 */
using UnityEngine;

namespace brivatia
{
	public interface IHave01Control
	{
		float Get01Value();

		bool Contains(SceneCommunicatorReceiver receiver);

		string Get01FieldSerialName();

		string Get01FieldDisplayName();

		Color Get01OutlineColour();
	}
}
