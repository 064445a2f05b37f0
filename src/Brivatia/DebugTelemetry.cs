/*
 * Writes frames per second and/or this object's speed into one Text, measured on real time since
 * startup. The first Update only records the time. Later frames average the frame count over each
 * updateFPSRate window and divide the distance moved by the real time elapsed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace brivatia
{
    public class DebugTelemetry : MonoBehaviour
    {
        public Text textUI;

        public float updateFPSRate = 1f;
        public string fpsFormat = "FPS {0}";

        public bool showFPS = false;
        public bool showSpeed = false;


        int frameCounter = 0;
        float frameTimer = 0f;
        float currentFPS = -1f;
        float lastRealTime = -1f;
        Vector3 lastPosition = Vector3.zero;
        bool lastPositionValid = false;
        public string speedFormat = "Speed {0} m/s";

        void Update()
        {
            float realTimeNow = Time.realtimeSinceStartup;
            float realTimeThen = lastRealTime;
            lastRealTime = realTimeNow;

            if (realTimeThen == -1)
                return;

            float realTimeDelta = realTimeNow - realTimeThen;
            if (showFPS)
            {
                frameCounter++;
                frameTimer += realTimeDelta;

                if (frameTimer >= updateFPSRate)
                {
                    // E.g. 61 frames in 1.02 s gives 59.8, shown as 59 after the int cast.
                    currentFPS = frameCounter / frameTimer;
                    if (textUI)
                    {
                        textUI.text = String.Format(fpsFormat, (int)currentFPS);
                    }
                    frameCounter = 0;
                    // Subtracting the period rather than zeroing carries the overshoot into the
                    // next window.
                    frameTimer -= updateFPSRate;
                }
            }

            if (showSpeed && realTimeDelta>0f)
            {
                if (lastPositionValid)
                {
                    float speed = (transform.position - lastPosition).magnitude / realTimeDelta;
                    if (textUI)
                    {
                        // With both options on, speed is written after FPS and so replaces it in
                        // the shared Text.
                        textUI.text = String.Format(speedFormat, speed);
                    }
                }
                lastPosition = transform.position;
                lastPositionValid = true;
            }
        }
    }
}
