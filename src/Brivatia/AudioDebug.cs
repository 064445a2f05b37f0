/*
 * Provides a fixed debug colour, built as a new Color on every read, and static entry points for
 * recording audio events starting and stopping, keyed by event id or GameObject.
 */
using UnityEngine;

namespace brivatia
{	
	public class AudioDebug : MonoBehaviour
	{
		public static Color primaryColor { get { return new Color(0.92f, 0.36f, 0.34f); } }

		public static void RecordStartEvent(GameObject gameObj, string eventName, uint id, bool persist = false)
		{
        }

		public static void RecordStartEventWithPosition(GameObject gameObj, string eventName, uint id, Vector3 position, float size)
		{
        }

		public static void RecordEventStopped(uint id)
		{
        }

		public static void RecordEventStopped(GameObject gameObj)
		{
        }
	}
}
