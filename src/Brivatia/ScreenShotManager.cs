/*
 * Key presses start and stop a run of screenshots. During a run, captures are taken every N frames
 * or every fixed time interval and written into a folder under numbered file names. The run ends
 * when totalToRecord shots have been taken or the stop key is pressed. The last instance to wake
 * becomes the static singleton. IsRecording and WantsHUDHidden read it through that singleton, so
 * the HUD can hide itself during recording. When no instance exists, both return false.
 */
using UnityEngine;

namespace brivatia
{
    public class ScreenShotManager : MonoBehaviour
    {
        //using this object is entirely optional - it simply allows you to capture, by pressing an allocated key,
        //screenshots of the scene.

        static ScreenShotManager instance = null;

        public static ScreenShotManager singleton { get { return instance; } }

        void Awake()
        {
            instance = this;
        }

        public bool screenShotManagerEnabled = true;

        /// <summary>
        /// The start and stop keys share a default. One press still toggles recording, because the
        /// checks in Update depend on the current state and handle only one branch per frame.
        /// </summary>
        public KeyCode startRecordingKeyCode = KeyCode.F11;
        public KeyCode stopRecordingKeyCode = KeyCode.F11;
        public string screenShotMasterFolder = "c:/dev/screenshots";
        /// <summary>
        /// The index is padded to four digits, so index 7 gives "screenshot0007.png".
        /// </summary>
        public string screenShotFileNameFormat = "screenshot{0:d4}.png";
        public int screenShotScale = 1;
        public bool hideHUDWhenRecording = true;
        public int totalToRecord = 1;
        /// <summary>
        /// A rate of 1 captures every frame; a rate of 3 captures on every third frame.
        /// </summary>
        public int frameRecordingRate = 1;  //every x frames
        /// <summary>
        /// About 0.033 seconds, which gives 30 shots per second of game time.
        /// </summary>
        public float TimeRecordingRate = 1.0f / 30.0f;


        public enum eMode
        {
            FrameBasedRecording,
            TimeBasedRecording
        }

        public eMode recordingMode = eMode.FrameBasedRecording;

        bool isRecording = false;
        int currentTotalRecorded = 0;
        /// <summary>
        /// This index is not reset when recording starts, so later runs go on numbering where the
        /// last run stopped.
        /// </summary>
        int screenShotIndex = 0;
        float timer = 0f;
        int frameCounter = 0;

        // Update is called once per frame
        void Update()
        {
            if (!screenShotManagerEnabled)
            {
                return;
            }
            float elapsed = Time.deltaTime;

            // The limit is checked one frame after the last shot. With totalToRecord at 1, one
            // shot is taken and recording stops on the next frame.
            if (isRecording && currentTotalRecorded >= totalToRecord)
            {
                StopRecording();
            }
            else if (isRecording && Input.GetKeyDown(stopRecordingKeyCode))
            {
                StopRecording();
            }
            else if (!isRecording && Input.GetKeyDown(startRecordingKeyCode))
            {
                StartRecording();
                // Returning here makes the first possible capture happen on the frame after the
                // key press.
                return;
            }

            if (isRecording)
            {
                bool takeShotNow = false;
                switch (recordingMode)
                {
                    case eMode.FrameBasedRecording:
                        frameCounter += 1;
                        if (frameCounter >= frameRecordingRate)
                        {
                            frameCounter = 0;
                            takeShotNow = true;
                        }
                        break;
                    case eMode.TimeBasedRecording:
                        timer += elapsed;
                        if (timer >= TimeRecordingRate)
                        {
                            // Subtracting the interval keeps any leftover time, so the schedule
                            // does not drift. Only one shot is taken per frame, so a long frame
                            // leaves a backlog that later frames work off.
                            timer -= TimeRecordingRate;
                            takeShotNow = true;
                        }
                        break;
                }
                if (takeShotNow)
                {
                    string FileName = string.Format(screenShotFileNameFormat, screenShotIndex);
                    // The full path is the folder, a slash and the formatted file name;
                    // screenShotScale multiplies the capture resolution.
                    ScreenCapture.CaptureScreenshot(string.Format("{0}/{1}", screenShotMasterFolder, FileName), screenShotScale);
                    screenShotIndex += 1;
                    currentTotalRecorded += 1;
                }
            }
        }

        public void StartRecording()
        {
            if (!isRecording)
            {
                Debug.Log("Starting recording screen shots.");
                isRecording = true;
                // Only the shot count is reset here; the frame counter and timer keep their values
                // from the last run.
                currentTotalRecorded = 0;

                if (!System.IO.Directory.Exists(screenShotMasterFolder))
                {
                    System.IO.Directory.CreateDirectory(screenShotMasterFolder);
                }
            }
        }

        public void StopRecording()
        {
            if (isRecording)
            {
                Debug.Log(string.Format("Saved {0} screen shots to {1}.", currentTotalRecorded, screenShotMasterFolder));
                isRecording = false;
            }
        }

        public static bool WantsHUDHidden
        {  
            get
            {
                // IsRecording already tests the singleton, so the HUD flag is read only when an
                // instance exists.
                return IsRecording && singleton.hideHUDWhenRecording;
            }
        }

        public static bool IsRecording
        {
            get
            {
                return singleton && singleton.isRecording;
            }
        }
    }
}
