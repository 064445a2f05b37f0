/*
 * Turns an AudioEnvironment into a Wwise spatial-audio room. AudioRoomManager calls Initialise,
 * which creates a hidden child game object as the room's own audio object, sends the room
 * parameters (reverb bus and level, transmission loss from wallThickness, orientation) to the
 * sound engine, and places the environment's own object in the room. Audio objects reported by the
 * environment are tracked and moved into or out of the room as they cross the zone, and each exit
 * reports whether the object stood inside one of the connected portals. Room events play on the
 * room object only while the player is inside the bounds grown by ExtraRolloffDistance;
 * UpdateRoomEvents starts and stops them on entry and exit.
 */
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace brivatia
{
    public class AudioRoom : AudioEnvironment
    {
        /// <summary>
        /// Posted on the room's own audio object, not on the environment's object.
        /// </summary>
        [Header("Room Events")]
        [InspectorNote("Room events will always be playing as long as the room is active. " +
            "They will propagate out of the room through portals")]
        [Separator]
        [SerializeField]
        private AK.Wwise.Event[] roomEvents;

        /// <summary>
        /// Sent both as the room's reverb level and as the room object's send level to itself.
        /// </summary>
        [Header("Room Reverb")]
        [InspectorNote("How much reverb will be applied to the room events?")]
        [DecibelSlider(MinDecibelValue = -80.0f, MaxDecibelValue = 0.0f)]
        [SerializeField]
        private float reverbBusSendAmount = 1f;

        /// <summary>
        /// Passed to Wwise as the room's transmission loss.
        /// </summary>
        [Header("Walls")]
        [InspectorNote("A normalised value describing how thick the walls are, for the purposes of " +
            "occlusion (sound transmission through a solid boundary). N.B. This only works when all " +
            "the portals connecting a room to the listener are closed.")]
        [Range(0f, 1f)]
        [SerializeField]
        private float wallThickness = 1f;

        /// <summary>
        /// The room's own audio object, created in Initialise; containment by environments is
        /// switched off for it.
        /// </summary>
        private AudioObject roomAudioObject;

        /// <summary>
        /// Bounds.Expand adds this amount to the size on each axis, so a room of size 20 x 4 x 20
        /// gets expanded bounds of 30 x 14 x 30, which is 5 units beyond each face.
        /// </summary>
        private static readonly float ExtraRolloffDistance = 10f;

        /// <summary>
        /// Initial capacity only; the portal list grows past it if needed.
        /// </summary>
        public static readonly int MaxPortals = 8;
        private List<AudioPortal> portals = new List<AudioPortal>(MaxPortals);

        public readonly List<AudioObject> objectsToTestAgainstZone =
            new List<AudioObject>(MaxContainedObjects);
        public readonly List<AudioObject> objectsInsideZone =
            new List<AudioObject>(MaxContainedObjects);

        /// <summary>
        /// Used by portals as the room id for a side with no room.
        /// </summary>
        public static ulong OutdoorsRoomId { get { return ulong.MaxValue; } }

        public GameObject roomGameObject { get; private set; }
        /// <summary>
        /// Valid only between Initialise and OnDestroyed; outside that window it returns the
        /// invalid room id, since it is derived from the generated game object.
        /// </summary>
        public ulong roomId
        {
            get
            {
                if (!roomGameObject)
                {
                    return AkRoom.INVALID_ROOM_ID;
                }

                return (ulong)roomGameObject.GetInstanceID();
            }
        }

        public bool isInitialised { get; private set; }

        /// <summary>
        /// The aux bus is given to Wwise as the room's reverb bus in Initialise rather than sent
        /// from objects.
        /// </summary>
        public override bool sendOwnObjectToAuxBus
        {
            get { return false; }
        }

        public override bool sendContainedObjectsToAuxBus
        {
            get { return false; }
        }

        public Bounds expandedBounds { get; private set; }

        public bool isPlayerInsideExpandedBounds { get; private set; }
        public bool wasPlayerInsideExpandedBounds { get; private set; }

        /// <summary>
        /// True only for the single spatial-test update in which the player crosses into the
        /// expanded bounds.
        /// </summary>
        public bool playerJustEnteredExpandedBounds
        {
            get { return isPlayerInsideExpandedBounds && !wasPlayerInsideExpandedBounds; }
        }
        public bool playerJustLeftExpandedBounds
        {
            get { return !isPlayerInsideExpandedBounds && wasPlayerInsideExpandedBounds; }
        }

        protected override void OnStart()
        {
            AudioRoomManager.RegisterRoom(this);
        }

        public void Initialise()
        {
            // HideFlags.DontSaveInEditor keeps the generated child out of saved scenes, and
            // SetParent with false keeps it at the room's local origin.
            roomGameObject = new GameObject(gameObject.name + " room");
            roomGameObject.hideFlags = HideFlags.DontSaveInEditor;
            roomGameObject.transform.SetParent(transform, false);

            roomAudioObject = AudioObjectManager.Register(roomGameObject);
            roomAudioObject.canBeContainedByEnvironments = false;

            var roomParams = new AkRoomParams();
            roomParams.ReverbAuxBus = auxBusId;
            roomParams.ReverbLevel = reverbBusSendAmount;
            roomParams.TransmissionLoss = wallThickness;
            roomParams.Up = transform.up;
            roomParams.Front = transform.forward;
            roomParams.RoomGameObj_AuxSendLevelToSelf = reverbBusSendAmount;
            roomParams.RoomGameObj_KeepRegistered = true;

            AkSoundEngine.SetRoom(roomId, roomParams, AkSurfaceReflector.INVALID_GEOMETRY_ID, roomGameObject.name);
            AkSoundEngine.SetObjectPosition(roomGameObject, roomGameObject.transform);

            AkSoundEngine.SetGameObjectInRoom(ownAudioObject.gameObject, roomId);

            // UpdateRoomEvents reacts only to transitions, so a player who is already inside at
            // this point needs the events started here.
            if (isPlayerInsideExpandedBounds)
            {
                for (int i = 0; i < roomEvents.Length; i++)
                {
                    AudioEventInterface.PostEvent(roomEvents[i], roomAudioObject);
                }
            }

            isInitialised = true;
        }

        protected override void OnDestroyed()
        {
            // Cleared first so the manager's initialisation passes would not treat the room as
            // live.
            isInitialised = false;

            if (isPlayerInsideExpandedBounds)
            {
                for (int i = 0; i < roomEvents.Length; i++)
                {
                    AudioEventInterface.StopEvent(roomEvents[i], roomAudioObject, 0u);
                }
            }

            // Must run before roomGameObject is cleared, because unregistering and RemoveRoom both
            // need roomId.
            AudioRoomManager.UnregisterRoom(this);

            AkSoundEngine.RemoveRoom(roomId);
            AudioObjectManager.Unregister(roomGameObject);

            roomAudioObject = null;
            roomGameObject = null;

            base.OnDestroyed();
        }

        protected override void OnBoundsUpdated()
        {
            base.OnBoundsUpdated();

            var zoneBounds = bounds;
            zoneBounds.Expand(ExtraRolloffDistance);

            expandedBounds = zoneBounds;
        }

        protected override void OnAudioObjectAdded(AudioObject audioObject)
        {
            base.OnAudioObjectAdded(audioObject);

            // ingnore registering itself
            if (audioObject == ownAudioObject || audioObject == roomAudioObject)
            {
                return;
            }

            if (IsObjectOwnedByAdjacentEnvironment(audioObject))
            {
                return;
            }

            objectsToTestAgainstZone.Add(audioObject);
            // Tested at once so an object that spawns inside the zone enters the room without
            // waiting for it to move.
            TestAudioObjectAgainstRoomZone(audioObject);
        }

        protected override void OnAudioObjectRemoved(AudioObject audioObject)
        {
            base.OnAudioObjectRemoved(audioObject);

            // Only objects that were being tracked are taken out of the room.
            if (objectsToTestAgainstZone.Remove(audioObject))
            {
                RemoveAudioObjectFromRoom(audioObject);
            }
        }

        protected override void ExpandMaxContainedObjectCount(int newCapacity)
        {
            base.ExpandMaxContainedObjectCount(newCapacity);

            objectsToTestAgainstZone.Capacity = newCapacity;
            objectsInsideZone.Capacity = newCapacity;
        }

        /// <summary>
        /// Acts only when inside-ness changes, so repeated tests of a still object do nothing.
        /// </summary>
        private void TestAudioObjectAgainstRoomZone(AudioObject audioObject)
        {
            var isInside = zone.IsInside(audioObject.position);

            if (objectsInsideZone.Contains(audioObject) && !isInside)
            {
                RemoveAudioObjectFromRoom(audioObject);
            }

            else if (!objectsInsideZone.Contains(audioObject) & isInside)
            {
                AddAudioObjectToRoom(audioObject);
            }
        }

        private void AddAudioObjectToRoom(AudioObject audioObject)
        {
            objectsInsideZone.Add(audioObject);
            audioObject.EnterRoom(this);
        }

        private void RemoveAudioObjectFromRoom(AudioObject audioObject)
        {
            AudioPortal insidePortal = null;

            // The first connected portal whose shape contains the object's position is used;
            // destroyed portals fail the Unity boolean check and are skipped.
            foreach (var portal in portals)
            {
                if (portal && portal.IsInside(audioObject.position, false, false))
                {
                    insidePortal = portal;
                    break;
                }
            }

            // Tells the object whether it left through a portal or through a wall.
            audioObject.LeaveRoom(this, insidePortal != null);

            objectsInsideZone.Remove(audioObject);
        }

        public void AddPortal(AudioPortal audioPortal)
        {
            portals.Add(audioPortal);
        }

        public void RemovePortal(AudioPortal audioPortal)
        {
            portals.Remove(audioPortal);
        }

        public void UpdateRoomObjectContainment()
        {
            for (int i = 0; i < objectsToTestAgainstZone.Count; i++)
            {
                var audioObject = objectsToTestAgainstZone[i];
                // Only objects whose transform has changed are retested, which keeps the per-frame
                // cost down.
                if (!audioObject.transformHasChanged)
                {
                    continue;
                }

                TestAudioObjectAgainstRoomZone(audioObject);
            }
        }

        protected override void OnUpdateSpatialTests(UpdateInfo updateInfo)
        {
            base.OnUpdateSpatialTests(updateInfo);

            // Keeps the previous result so the just-entered and just-left properties can detect
            // the crossing.
            wasPlayerInsideExpandedBounds = isPlayerInsideExpandedBounds;
            isPlayerInsideExpandedBounds = expandedBounds.Contains(updateInfo.playerWorldPosition);
        }

        public void UpdateRoomEvents()
        {
            if (playerJustEnteredExpandedBounds)
            {
                for (int i = 0; i < roomEvents.Length; i++)
                {
                    AudioEventInterface.PostEvent(roomEvents[i], roomAudioObject);
                }
            }

            else if (playerJustLeftExpandedBounds)
            {
                for (int i = 0; i < roomEvents.Length; i++)
                {
                    AudioEventInterface.StopEvent(roomEvents[i], roomAudioObject, 0u);
                }
            }
        }
    }
}
