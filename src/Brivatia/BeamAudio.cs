namespace brivatia
{
    using Brivatia;
    using UnityEngine;

#if UNITY_EDITOR
    using UnityEditor;
#endif

    /// <summary>
    /// Component that controls the audio of a <see cref="BeamMeshGenerator"/> instance. Contains the beam loop audio,
    /// containment and rolloff parameters and movement parameters.
    /// </summary>
    public class BeamAudio : MonoBehaviour
    {
        #region Config
        [Header("Config")]
        public BeamMeshGenerator beamMeshGenerator;

        [AudioListenerSelection(leaveDefaultAsNull = false)]
        public AudioListenerAsset listener;
        #endregion

        #region Beam Loop Audio
        [Header("Beam Loop")]
        public AK.Wwise.Event beamLoopStartEvent;
        public AK.Wwise.Event beamLoopStopEvent;

        [Header("Distancing"), Min(0f)]
        public float rolloffDistance = 5f;
        #endregion

        #region Boundary Audio

        [Header("Boundary Parameters")]

        [Tooltip("This is the absolute distance in world units to the closest boundary")]
        public AK.Wwise.RTPC distanceToBoundaryRtpc;

        [Tooltip("This is a normalised rolloff value that is 1 when inside the beam and rolls off to 0 over the rolloff distance specified.")]
        public AK.Wwise.RTPC boundaryRolloffRtpc;

        #endregion

        #region Movement Parameters

        [Header("Movement Parameters")]

        [Tooltip("Angular speed of the beam's focal direction in degrees per second")]
        public AK.Wwise.RTPC movementSpeed;
        #endregion

        #region Private Data
        private SoundAsset beamLoopSoundAsset;
        private AudioObject audioObject;
        private ISoundInstance beamLoopSoundInstance;
        private float distanceToClosestBoundary;
        private bool isInside;
        private bool isWithinRolloff;

        private Vector3 previousLookDirection;
        private float angularSpeed;
        #endregion

        private void Start()
        {
            beamLoopSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(beamLoopStartEvent, beamLoopStopEvent);
            audioObject = AudioObjectManager.Register(gameObject);
            Brivatia.AudioListenerManager.OverrideListenerForObject(listener, audioObject.handleId);

            previousLookDirection = beamMeshGenerator.lookDirection;
        }

        private void OnDestroy()
        {
            if (beamLoopSoundInstance != null)
            {
                beamLoopSoundInstance.Stop();
                beamLoopSoundInstance = null;
            }

            AudioObjectManager.Unregister(audioObject.gameObject);
            audioObject = null;
        }

        private void UpdateContainment(Vector3 position)
        {
            bool beamActive = beamMeshGenerator.isActiveAndEnabled;
            isInside = beamActive && beamMeshGenerator.ContainsPoint(position);
            if (beamActive)
            {
                distanceToClosestBoundary = beamMeshGenerator.DistanceToClosestBoundary(position);
            }
            isWithinRolloff = beamActive && distanceToClosestBoundary < rolloffDistance;
        }

        private void UpdateSpeed()
        {
            var deltaTime = Time.deltaTime;
            var look = beamMeshGenerator.lookDirection;
            if (deltaTime > 0)
            {
                var angleBetween = Vector3.Angle(previousLookDirection, look);
                angularSpeed = angleBetween / deltaTime;
            }
            previousLookDirection = look;
        }

        private void UpdateSounds()
        {
            if (isWithinRolloff && beamLoopSoundInstance == null)
            {
                beamLoopSoundInstance = SoundManager.PlaySound(beamLoopSoundAsset, audioObject.handleId);
            }
            else if (!isWithinRolloff && beamLoopSoundInstance != null)
            {
                beamLoopSoundInstance.Stop();
                beamLoopSoundInstance = null;
            }
        }

        private void UpdateParameters()
        {
            float rolloff = isInside ? 1f : 0f;
            if (isWithinRolloff && !isInside)
            {
                rolloff = 1f - Mathf.Clamp01(distanceToClosestBoundary / rolloffDistance);
            }

            SetRTPC.SetValueWithParameters(rolloff, boundaryRolloffRtpc, false, audioObject);
            SetRTPC.SetValueWithParameters(distanceToClosestBoundary, distanceToBoundaryRtpc, false, audioObject);
            SetRTPC.SetValueWithParameters(angularSpeed, movementSpeed, false, audioObject);
        }

        void Update()
        {
            if(Brivatia.AudioListenerManager.FindListener(listener, out AudioListenerBase listenerBase))
            {
                UpdateContainment(listenerBase.transform.position);
                UpdateSpeed();
                UpdateParameters();
                UpdateSounds();                
            }
        }
    }
}
