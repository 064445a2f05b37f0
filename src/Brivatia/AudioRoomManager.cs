/*
 * A scene singleton that keeps the audio rooms and portals and drives them each frame. Rooms and
 * portals register through static methods, which do nothing until an instance exists, and are
 * queued for initialisation. OnUpdate runs in a fixed order: initialise queued rooms and map their
 * ids, initialise queued portals, step fading portals, then update room containment and room
 * events. Because rooms are initialised first, a portal queued in the same frame reads valid room
 * ids in Init.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class AudioRoomManager : MonoBehaviour
    {
        /// <summary>
        /// Initial capacities only; the collections grow past these numbers.
        /// </summary>
        [SerializeField]
        private int maxRooms = 64;

        [SerializeField]
        private int maxPortals = 64;

        /// <summary>
        /// Holds only rooms that have been initialised, keyed by the room id created during
        /// initialisation.
        /// </summary>
        private Dictionary<ulong, AudioRoom> idsToRooms;

        private List<AudioRoom> audioRooms;
        private List<AudioRoom> audioRoomsToBeInitialised;
        private List<AudioPortal> audioPortals;
        private List<AudioPortal> audioPortalsToBeInitialised;
        private List<AudioPortal> audioPortalsToBeUpdated;

        public static AudioRoomManager instance { get; private set; }

        private bool wasSpatialListenerInRoom;

        public void Awake()
        {
            // The most recent manager to wake becomes the instance that every static call uses.
            instance = this;

            idsToRooms = new Dictionary<ulong, AudioRoom>(maxRooms);
            audioRooms = new List<AudioRoom>(maxRooms);
            audioRoomsToBeInitialised = new List<AudioRoom>(maxRooms);
            audioPortals = new List<AudioPortal>(maxPortals);
            audioPortalsToBeInitialised = new List<AudioPortal>(maxPortals);
            audioPortalsToBeUpdated = new List<AudioPortal>(maxPortals);
        }

        public void OnStart()
        {
            for (int i = 0; i < audioRooms.Count; i++)
            {
                var audioRoom = audioRooms[i];
                // Rooms set up here stay in the initialisation queue, and InitRooms skips them
                // through this check; without it, Dictionary.Add would throw on the duplicate id.
                if (audioRoom.isInitialised)
                {
                    continue;
                }
                audioRoom.Initialise();
                idsToRooms.Add(audioRoom.roomId, audioRoom);
            }
        }

        public void OnDestroy()
        {
            audioPortalsToBeUpdated.Clear();
            audioPortalsToBeInitialised.Clear();
            audioPortals.Clear();

            audioRoomsToBeInitialised.Clear();
            audioRooms.Clear();

            // After this, registration calls are ignored until another manager wakes.
            instance = null;
        }

        public static void RegisterRoom(AudioRoom audioRoom)
        {
            if (!instance)
            {
                return;
            }

            // Duplicate registrations are ignored, so a room is queued at most once.
            if (!instance.audioRooms.Contains(audioRoom))
            {
                instance.audioRooms.Add(audioRoom);
                instance.audioRoomsToBeInitialised.Add(audioRoom);
            }
        }

        public static void UnregisterRoom(AudioRoom audioRoom)
        {
            if (!instance)
            {
                return;
            }

            if (instance.audioRooms.Contains(audioRoom))
            {
                instance.audioRooms.Remove(audioRoom);
                instance.audioRoomsToBeInitialised.Remove(audioRoom);
                // Relies on the room still holding its game object; AudioRoom.OnDestroyed calls
                // this before clearing it.
                instance.idsToRooms.Remove(audioRoom.roomId);
            }
        }

        public static bool TryGetRoom(ulong roomId, out AudioRoom audioRoom)
        {
            // Finds only rooms that have already been initialised, since ids are added at that
            // point.
            return instance.idsToRooms.TryGetValue(roomId, out audioRoom);
        }

        public static void RegisterPortal(AudioPortal portal)
        {
            if (!instance)
            {
                return;
            }

            if (!instance.audioPortals.Contains(portal))
            {
                instance.audioPortals.Add(portal);
                instance.audioPortalsToBeInitialised.Add(portal);
            }
        }

        public static void UnregisterPortal(AudioPortal portal)
        {
            if (!instance)
            {
                return;
            }

            if (instance.audioPortals.Contains(portal))
            {
                instance.audioPortals.Remove(portal);
                instance.audioPortalsToBeInitialised.Remove(portal);
                // Also removes the portal from the update list, so a destroyed portal is never
                // stepped.
                instance.audioPortalsToBeUpdated.Remove(portal);
            }
        }

        public static void AddPortalToUpdate(AudioPortal portal)
        {
            if (!instance)
            {
                return;
            }

            if (!instance.audioPortalsToBeUpdated.Contains(portal))
            {
                instance.audioPortalsToBeUpdated.Add(portal);
            }
        }
        public static void RemovePortalFromUpdate(AudioPortal portal)
        {
            if (!instance)
            {
                return;
            }

            if (instance.audioPortalsToBeUpdated.Contains(portal))
            {
                instance.audioPortalsToBeUpdated.Remove(portal);
            }
        }

        private void InitPortals()
        {
            for (int i = 0; i < audioPortalsToBeInitialised.Count; i++)
            {
                audioPortalsToBeInitialised[i].Init();
            }

            // Each queued portal is initialised once and then dropped from the queue.
            audioPortalsToBeInitialised.Clear();
        }

        private void UpdatePortals()
        {
            for (int i = 0; i < audioPortalsToBeUpdated.Count; i++)
            {
                audioPortalsToBeUpdated[i].OnUpdate();
            }
        }

        private void InitRooms()
        {
            for (int i = 0; i < audioRoomsToBeInitialised.Count; i++)
            {
                var audioRoom = audioRoomsToBeInitialised[i];
                if (audioRoom.isInitialised)
                {
                    continue;
                }
                audioRoom.Initialise();
                idsToRooms.Add(audioRoom.roomId, audioRoom);
            }

            audioRoomsToBeInitialised.Clear();
        }

        private void UpdateRooms()
        {
            // All containment updates finish before any room events are updated.
            for (int i = 0; i < audioRooms.Count; i++)
            {
                audioRooms[i].UpdateRoomObjectContainment();
            }

            for (int i = 0; i < audioRooms.Count; i++)
            {
                audioRooms[i].UpdateRoomEvents();
            }
        }

        /// <summary>
        /// Expected to be called once per frame by its owner; this class has no Update method of
        /// its own.
        /// </summary>
        public void OnUpdate()
        {
            InitRooms();
            InitPortals();
            UpdatePortals();
            UpdateRooms();
        }
    }
}
