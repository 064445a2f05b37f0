/*
 * Registers a box-shaped Wwise spatial-audio portal joining a front room and a back room, where a
 * missing room counts as outdoors, and fades it between open and closed. Start registers the
 * portal with AudioRoomManager and with both rooms. The manager later calls Init, and while the
 * portal is Opening or Closing it calls OnUpdate each frame, which moves openAmount and pushes
 * obstruction and occlusion to the sound engine. UpdatePortal resends the pose, size, enabled flag
 * and room ids whenever the state changes. The game object's instance id is used as the portal id
 * in every sound engine call, and OnDestroy undoes all of the registration.
 */
using UnityEngine;

namespace brivatia
{
    public class AudioPortal : ShapeCuboid, IPlayAudioInEditMode
    {
        /// <summary>
        /// Opening and Closing are the fading states that OnUpdate advances; Open and Closed are at
        /// rest.
        /// </summary>
        public enum State
        {
            Closed,
            Opening,
            Open,
            Closing
        }

        /// <summary>
        /// A null room on either side is sent to Wwise as AudioRoom.OutdoorsRoomId by UpdatePortal.
        /// </summary>
        [Header("Rooms")]

        [InspectorNote("The room connected to the front of this portal (where the z arrow is pointing)")]
        public AudioRoom frontRoom;

        [InspectorNote("The room connected to the back of this portal (where the z arrow is not pointing)")]
        public AudioRoom backRoom;

        /// <summary>
        /// Read only by Init; later changes go through Open, Close, StartOpening or StartClosing.
        /// </summary>
        [Header("Configuration")]
        [SerializeField]
        private State initialState = State.Open;

        /// <summary>
        /// Seconds for openAmount to go from 0 to 1; OnUpdate divides deltaTime by this value.
        /// </summary>
        [InspectorNote("How much time it takes for the portal to open")]
        [SerializeField]
        private float openTime = 1f;
        [InspectorNote("How much time it takes for the portal to close")]
        [SerializeField]
        private float closeTime = 1f;

        /// <summary>
        /// Allocated once in OnAwake and refilled by each UpdatePortal call rather than recreated.
        /// </summary>
        private AkTransform portalTransform;
        private AkExtent extents;
        /// <summary>
        /// Fade position from 0 (shut) to 1 (open); obstruction and occlusion are both derived from
        /// it.
        /// </summary>
        private float openAmount;

        private void OnValidate()
        {
            // check for duplicate rooms
            if (frontRoom && backRoom)
            {
                if (frontRoom == backRoom)
                {
                }
            }
        }


        public State currentState { get; private set; }
        public bool isOpen { get { return currentState == State.Open; } }

        public override void OnAwake()
        {
            base.OnAwake();

            portalTransform = new AkTransform();
            extents = new AkExtent();
        }

        private void Start()
        {
            AudioRoomManager.RegisterPortal(this);

            // add portal to rooms
            if (frontRoom)
            {
                frontRoom.AddPortal(this);
            }

            if (backRoom)
            {
                backRoom.AddPortal(this);
            }
        }

        public void Init()
        {
            currentState = initialState;
            // A portal that starts Closing begins fully open and fades down; one that starts
            // Opening begins at 0.
            openAmount = currentState == State.Open || currentState == State.Closing ? 1f : 0f;

            // A portal that starts mid-fade must be on the manager's update list, or OnUpdate
            // would never move it.
            if (currentState == State.Opening || currentState == State.Closing)
            {
                AudioRoomManager.AddPortalToUpdate(this);
            }

            UpdatePortal();
        }

        public void Deinit()
        {
            // Removes the portal from the sound engine by the same instance id that UpdatePortal
            // registered.
            AudioVerifier.Check = AkSoundEngine.RemovePortal((ulong) gameObject.GetInstanceID());
        }

        private void OnDestroy()
        {
            if (frontRoom)
            {
                frontRoom.RemovePortal(this);
            }

            if (backRoom)
            {
                backRoom.RemovePortal(this);
            }

            AudioRoomManager.UnregisterPortal(this);

            // Runs after the manager has unregistered the portal, so OnUpdate is no longer called
            // on it.
            Deinit();
        }

        public void Open()
        {
            // Acts only from Closed and only changes the enabled flag that UpdatePortal sends; a
            // fading portal is left alone.
            if (currentState == State.Closed)
            {
                currentState = State.Open;
                UpdatePortal();
            }
        }


        public void Close()
        {
            if (currentState == State.Open)
            {
                currentState = State.Closed;
                UpdatePortal();
            }
        }

        /// <summary>
        /// Sets the state whatever it was before; the manager keeps no duplicates, so repeated
        /// calls do not step the fade twice.
        /// </summary>
        public void StartOpening()
        {
            currentState = State.Opening;
            AudioRoomManager.AddPortalToUpdate(this);
            UpdatePortal();
        }

        public void StartClosing()
        {
            currentState = State.Closing;
            AudioRoomManager.AddPortalToUpdate(this);
            UpdatePortal();
        }

        public void OnUpdate()
        {
            switch (currentState)
            {
                case State.Opening:
                    // The step is deltaTime / openTime, so with openTime 1 and a 0.016 s frame
                    // openAmount rises by 0.016, and a full open takes about 63 frames.
                    openAmount = Mathf.MoveTowards(openAmount, 1f, Time.deltaTime / openTime);

                    if (openAmount >= 1.0f)
                    {
                        currentState = State.Open;
                        // Leaves the update list once the fade ends, so resting portals cost
                        // nothing per frame.
                        AudioRoomManager.RemovePortalFromUpdate(this);
                        UpdatePortal();
                    }

                    break;
                case State.Closing:
                    openAmount = Mathf.MoveTowards(openAmount, 0f, Time.deltaTime / closeTime);

                    if (openAmount <= 0.0f)
                    {
                        currentState = State.Closed;
                        AudioRoomManager.RemovePortalFromUpdate(this);
                        UpdatePortal();
                    }

                    break;
            }

            openAmount = Mathf.Clamp01(openAmount);

            UpdateObstructionAndOcclusion();
        }

        public void UpdatePortal()
        {
            portalTransform.Set(transform.position.x,
                transform.position.y,
                transform.position.z,
                transform.forward.x,
                transform.forward.y,
                transform.forward.z,
                transform.up.x,
                transform.up.y,
                transform.up.z);

            // The portal box is a unit cube scaled by localScale, so each half extent is half the
            // local scale on that axis; a scale of (2, 3, 0.5) gives halfWidth 1, halfHeight 1.5
            // and halfDepth 0.25.
            var scale = transform.localScale * 0.5f;
            extents.halfDepth = scale.z;
            extents.halfWidth = scale.x;
            extents.halfHeight = scale.y;

            ulong frontId = frontRoom ? frontRoom.roomId : AudioRoom.OutdoorsRoomId;
            ulong backId = backRoom ? backRoom.roomId : AudioRoom.OutdoorsRoomId;

            // Only Closed disables the portal, so it is enabled at once while Opening and stays
            // enabled while Closing until the fade reaches 0.
            AudioVerifier.Check = AkSoundEngine.SetRoomPortal((ulong) gameObject.GetInstanceID(), 
                portalTransform,
                extents,
                currentState != State.Closed,
                frontId,
                backId);
        }

        /// <summary>
        /// https://www.audiokinetic.com/en/public-library/2020.2.0_7538/?id=obstruction_occlusion_2019_2&source=Help
        /// </summary>
        public void UpdateObstructionAndOcclusion()
        {
            // opening: 1 -> 0; closing: 0 -> 1
            float obstruction = 1f - openAmount;
            // Both values equal 1 - openAmount, so openAmount 0.25 sends 0.75 obstruction and 0.75
            // occlusion.
            float occlusion = 1f - openAmount;

            AudioVerifier.Check = AkSoundEngine.SetPortalObstructionAndOcclusion((ulong) gameObject.GetInstanceID(), 
                Mathf.Clamp01(obstruction),
                Mathf.Clamp01(occlusion));
        }

        void IPlayAudioInEditMode.Enable()
        {
            // Runs Awake and then Start directly, so the portal can register outside play mode.
            Awake();
            Start();
        }

        void IPlayAudioInEditMode.Disable()
        {
            // Reuses the same teardown as OnDestroy: detach from the rooms, unregister, and remove
            // from the sound engine.
            OnDestroy();
        }

        event System.Action<IPlayAudioInEditMode> IPlayAudioInEditMode.dataChanged
        {
            // Subscriptions are discarded and neither event is ever raised.
            add { }
            remove { }
        }

        event System.Action<IPlayAudioInEditMode> IPlayAudioInEditMode.deleted
        {
            add { }
            remove { }
        }
    }
}
