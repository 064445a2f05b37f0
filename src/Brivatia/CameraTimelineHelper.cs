/*
 * Waits frame by frame until the app's camera manager, the Cinemachine core and an active
 * Cinemachine brain all exist, and then binds that brain to every Cinemachine track of the
 * assigned timeline. The checks run in that order, and any missing piece makes Update return early
 * so the next frame tries again. Once a binding has been made, the brain lookup is skipped.
 */
using UnityEngine;
using Cinemachine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace brivatia
{
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class CameraTimelineHelper : MonoBehaviour
    {
        /*
         * Tracks can be assigned to multiple objects/components. We need to first find all tracks we have control over
         * then find the right data for each track and assign it to the object we have.
         */

        public PlayableDirector m_Timeline;
        CameraManager m_CameraManager;
        CinemachineVirtualCamera m_VCam;
        bool m_BrainSet = false;
        bool m_CamActivated = false;

        void Awake()
        {
            m_VCam = GetComponent<CinemachineVirtualCamera>();

        }

        /// <summary>
        /// Holds the last wait message shown, so that each message is logged once rather than every
        /// frame; -1 means none has been shown yet.
        /// </summary>
        int lastDebug = -1;

        // Update is called once per frame
        void Update()
        {
            if (m_CameraManager == null)
            {
                // The camera manager is fetched once and kept. Until the singleton, its game
                // status and its camera manager all exist, the rest of Update does not run.
                if (AppManagerSomerville.singleton && AppManagerSomerville.singleton.gameStatus && AppManagerSomerville.singleton.gameStatus.cameraManager)
                    m_CameraManager = AppManagerSomerville.singleton.gameStatus.cameraManager;
                else return;
            }

            if (CinemachineCore.Instance == null)
            {
                if (lastDebug != 1)
                {
                    lastDebug = 1;
                    Debug.Log("Waiting for CinemachineCore.Instance ...");
                }
                
                return;
            }

            if (!m_BrainSet)
            {
                // With no brain registered yet, this returns and retries next frame.
                if (CinemachineCore.Instance.BrainCount == 0)
                {
                    if (lastDebug != 2)
                    {
                        lastDebug = 2;  
                    }    
                    
                    return;
                }

                // Only the brain at index 0 is used.
                CinemachineBrain brain = CinemachineCore.Instance.GetActiveBrain(0);
                if(brain == null)
                {
                    Debug.Log("CinemachineBrain null!");
                    return;
                }
                SetCinemachineBrain(brain);
            }
        }

        private void SetCinemachineBrain(CinemachineBrain brain)
        {
            // If the assigned asset is not a TimelineAsset, m_BrainSet stays false, so the lookup
            // and this call repeat every frame.
            TimelineAsset timelineAsset = m_Timeline.playableAsset as TimelineAsset;
            if (timelineAsset == null)
                return;

            var tracks = timelineAsset.GetOutputTracks();

            foreach (var track in tracks)
            {
                if (track is CinemachineTrack)
                {
                    // The same brain is bound to every Cinemachine track. m_BrainSet becomes true
                    // only if at least one such track exists.
                    m_Timeline.SetGenericBinding(track, brain);
                    m_BrainSet = true;
                }
            }
        }
    }
}
