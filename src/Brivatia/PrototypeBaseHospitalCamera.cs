/*
 * Scrubs a camera Timeline by hand, easing the playhead toward a frame chosen from gameplay
 * progress. Start sets the first target from the intro move. Once the gameplay sequence starts,
 * each Update picks the move for the number of completed challenges. The director runs in manual
 * update mode, so only the eased time set here moves it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace brivatia
{
    public class PrototypeBaseHospitalCamera : MonoBehaviour
    {
        [Serializable] 
        public class Move
        {
            [HideInInspector]public string name;
            public float TargetFrameOnTimeline = 0;
            public float GetTimelineTarget()
            {
                // Frames are counted at 60 per second, so frame 120 targets 2.0 seconds.
                return TargetFrameOnTimeline / 60.0f; // Use Constants.PhysicsFramerate if we *really* need to keep in sync with physics 
            }
            /// <summary>
            /// Smooth time passed to SmoothDamp while this move is active; larger values ease more
            /// slowly.
            /// </summary>
            public float Damping = 1.0f;
        };
        
        public PrototypeBaseHospitalGameplay BaseGameplayController;
        public PlayableDirector CameraDirector;

        [Space(10)]
        public Move CameraMoveDuringIntro = new Move();

        [Space(10)]
        public List<Move> CameraMoveDuringEachChallenge = new List<Move>();

        // Code:
        //  ---------------
        
        private int MoveIndex = -1;
        
        private float CurrentTimelineTarget;
        private float CurrentTimelinePosition;
        private float CurrentTimelineVelocity;
        private float CurrentDamping;

        
        void Start()
        {
            // Setup Timeline
            CurrentTimelineTarget = CameraMoveDuringIntro.GetTimelineTarget();
            CurrentDamping = CameraMoveDuringIntro.Damping;
            CameraDirector.timeUpdateMode = DirectorUpdateMode.Manual;
            CameraDirector.initialTime = 0;
        }

        void Update()
        {
            if (CameraDirector != null && BaseGameplayController != null)
            {
                if (BaseGameplayController.HasGameplaySequenceStarted())
                {
                    int LatestCompletedChallenge = BaseGameplayController.GetNumberOfCompletedChallenges();
                    // Progress past the end of the list keeps the last move; the list needs at
                    // least one entry once the sequence has started.
                    int TargetMoveIndex = Mathf.Clamp(LatestCompletedChallenge, 0, CameraMoveDuringEachChallenge.Count - 1);

                    MoveIndex = TargetMoveIndex;
                    
                    CurrentTimelineTarget = CameraMoveDuringEachChallenge[MoveIndex].GetTimelineTarget();
                    CurrentDamping = CameraMoveDuringEachChallenge[MoveIndex].Damping;
                }
                
                // Run Timeline
                CurrentTimelinePosition = Mathf.SmoothDamp(CurrentTimelinePosition, CurrentTimelineTarget, ref CurrentTimelineVelocity, CurrentDamping);
                
                CameraDirector.time = CurrentTimelinePosition;
                // Asks the director to evaluate at the newly set time on its next update.
                CameraDirector.DeferredEvaluate();
            }
        }

        // Editor UI:
        //  ---------------

        void OnValidate()
        {
            // Update your object's fields here
            for (int i = 0; i < CameraMoveDuringEachChallenge.Count; i++)
            {
                // Labels entries by 1-based challenge number.
                CameraMoveDuringEachChallenge[i].name = "While playing challenge " + (i + 1).ToString("F0");
            }
        }
    }
}
