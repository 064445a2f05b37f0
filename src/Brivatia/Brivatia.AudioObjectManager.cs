using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// The sound engine's side of audio objects, beneath the pooled brivatia.AudioObjectManager: hands out one
    /// handle per registered game object (repeat registrations of the same object count up and share its handle),
    /// raises an event on every registration and unregistration, and sends each object's position to the sound
    /// engine, either its one position or, in the multiple-position mode, a list of positions.
    /// </summary>
    public static class AudioObjectManager
    {
        /// <summary>
        /// How the sound engine places an object.
        /// </summary>
        public enum PositionMode
        {
            /// <summary>
            /// One position, the one SetPositionAndRotation last gave (the mode every object starts in).
            /// </summary>
            SinglePosition,

            /// <summary>
            /// Several positions, each a source of the same sound, set with SetMultiplePositionModePositions; the
            /// object's own position is not sent while in this mode.
            /// </summary>
            MultipleMovingPositions,

            /// <summary>
            /// One position that the owner places itself (a particle, a point within bounds); it is sent like
            /// SinglePosition.
            /// </summary>
            ObjectPositionCustom,
        }

        private sealed class Entry
        {
            public GameObject gameObject;
            public uint refCount;
            public PositionMode positionMode = PositionMode.SinglePosition;
            public int maxPositions = 1;
            public AkPositionArray positions;
            public Vector3 position;
            public Vector3 forward = Vector3.forward;
            public Vector3 up = Vector3.up;
        }

        private static readonly Dictionary<AudioObjectHandle, Entry> entries = new Dictionary<AudioObjectHandle, Entry>();
        private static readonly Dictionary<GameObject, AudioObjectHandle> handlesByGameObject = new Dictionary<GameObject, AudioObjectHandle>();
        private static uint nextId = 1;

        /// <summary>
        /// Raised on every Register that returns a valid handle, including repeats for an object already registered.
        /// </summary>
        public static event Action<AudioObjectHandle> audioObjectRegistered;

        /// <summary>
        /// Raised on every Unregister of a registered handle; after the last one the handle no longer names its
        /// object.
        /// </summary>
        public static event Action<AudioObjectHandle> audioObjectUnregistered;

        /// <summary>
        /// Returns the game object's handle, registering it on first use; a null game object gets Invalid and no
        /// event.
        /// </summary>
        public static AudioObjectHandle Register(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return AudioObjectHandle.Invalid;
            }

            AudioObjectHandle handle;
            if (handlesByGameObject.TryGetValue(gameObject, out handle))
            {
                ++entries[handle].refCount;
            }
            else
            {
                handle = new AudioObjectHandle(nextId++);
                if (nextId == 0)
                {
                    nextId = 1;
                }

                Entry entry = new Entry();
                entry.gameObject = gameObject;
                entry.refCount = 1;
                entries.Add(handle, entry);
                handlesByGameObject.Add(gameObject, handle);
            }

            audioObjectRegistered?.Invoke(handle);
            return handle;
        }

        /// <summary>
        /// Drops one registration of the handle and sets the caller's copy to Invalid. The last one releases the
        /// object (and its listener override) before the event is raised.
        /// </summary>
        public static void Unregister(ref AudioObjectHandle handle)
        {
            Entry entry;
            if (!entries.TryGetValue(handle, out entry))
            {
                handle = AudioObjectHandle.Invalid;
                return;
            }

            AudioObjectHandle unregistered = handle;
            handle = AudioObjectHandle.Invalid;

            --entry.refCount;
            if (entry.refCount == 0)
            {
                entries.Remove(unregistered);
                handlesByGameObject.Remove(entry.gameObject);
                AudioListenerManager.ForgetEmitter(unregistered);
            }

            audioObjectUnregistered?.Invoke(unregistered);
        }

        /// <summary>
        /// Calls the action once for each registered handle whose object still exists, however many times it was
        /// registered.
        /// </summary>
        public static void ForEachRegisteredAudioObject(Action<AudioObjectHandle> action)
        {
            if (action == null)
            {
                return;
            }

            foreach (AudioObjectHandle handle in new List<AudioObjectHandle>(entries.Keys))
            {
                Entry entry;
                if (entries.TryGetValue(handle, out entry) && entry.gameObject)
                {
                    action(handle);
                }
            }
        }

        /// <summary>
        /// The game object the handle names, or null for Invalid or an unregistered handle.
        /// </summary>
        public static GameObject GetGameObject(AudioObjectHandle handle)
        {
            Entry entry;
            return entries.TryGetValue(handle, out entry) ? entry.gameObject : null;
        }

        /// <summary>
        /// Keeps the object's position and orientation and, unless it is in the multiple-position mode, sends them
        /// to the sound engine.
        /// </summary>
        public static void SetPositionAndRotation(AudioObjectHandle handle, Vector3 position, Vector3 forward, Vector3 up)
        {
            Entry entry;
            if (!entries.TryGetValue(handle, out entry))
            {
                return;
            }

            entry.position = position;
            entry.forward = forward;
            entry.up = up;

            if (entry.positionMode != PositionMode.MultipleMovingPositions)
            {
                AkSoundEngine.SetObjectPosition(entry.gameObject, position, forward, up);
            }
        }

        /// <summary>
        /// Switches how the object is placed. positionCount is how many positions the multiple-position mode takes
        /// at most (later lists are cut to it); leaving that mode sends the object's own position again.
        /// </summary>
        public static void SetPositionMode(AudioObjectHandle handle, PositionMode positionMode, int positionCount)
        {
            Entry entry;
            if (!entries.TryGetValue(handle, out entry))
            {
                return;
            }

            entry.positionMode = positionMode;
            entry.maxPositions = Mathf.Max(1, positionCount);

            if (positionMode == PositionMode.MultipleMovingPositions)
            {
                entry.positions = new AkPositionArray((uint)entry.maxPositions);
            }
            else
            {
                entry.positions = null;
                AkSoundEngine.SetObjectPosition(entry.gameObject, entry.position, entry.forward, entry.up);
            }
        }

        /// <summary>
        /// Sends the positions (at most the count given to SetPositionMode, the first ones kept), each facing the
        /// object's orientation; ignored unless the object is in the multiple-position mode.
        /// </summary>
        public static void SetMultiplePositionModePositions(AudioObjectHandle handle, IList<Vector3> positions)
        {
            SetMultiplePositions(handle, positions != null ? positions.Count : 0, positions != null, i => positions[i]);
        }

        /// <summary>
        /// As the Vector3 overload, for positions kept as float3.
        /// </summary>
        public static void SetMultiplePositionModePositions(AudioObjectHandle handle, IList<float3> positions)
        {
            SetMultiplePositions(handle, positions != null ? positions.Count : 0, positions != null, i => positions[i]);
        }

        private static void SetMultiplePositions(AudioObjectHandle handle, int positionCount, bool hasPositions, Func<int, Vector3> position)
        {
            Entry entry = MultiplePositionEntry(handle, hasPositions);
            if (entry == null)
            {
                return;
            }

            int count = Mathf.Min(positionCount, entry.maxPositions);
            for (int i = 0; i < count; ++i)
            {
                entry.positions.Add(position(i), entry.forward, entry.up);
            }
            SendMultiplePositions(entry, count);
        }

        private static Entry MultiplePositionEntry(AudioObjectHandle handle, bool hasPositions)
        {
            Entry entry;
            if (!hasPositions || !entries.TryGetValue(handle, out entry) || entry.positionMode != PositionMode.MultipleMovingPositions)
            {
                return null;
            }

            entry.positions.Reset();
            return entry;
        }

        private static void SendMultiplePositions(Entry entry, int count)
        {
            AkSoundEngine.SetMultiplePositions(entry.gameObject, entry.positions, (ushort)count, AkMultiPositionType.MultiPositionType_MultiSources);
        }
    }
}
