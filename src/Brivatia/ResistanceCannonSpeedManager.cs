/*
 * Holds one scene-wide gameplay speed multiplier through a static instance. The first instance to
 * wake registers itself, and any later one only logs an error. With no instance, ScaledDeltaTime
 * returns plain frame time, GetSpeed returns 1 and SetGameplaySpeed does nothing.
 */
using UnityEngine;

namespace brivatia
{
    public class ResistanceCannonSpeedManager : MonoBehaviour
    {
        public static ResistanceCannonSpeedManager Instance;
        private float _currentGameplaySpeed = 1;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Debug.LogError("Two instances of "+GetType()+" in the scene.");
            }
        }

        public static float ScaledDeltaTime()
        {
            if (Instance)
            {
               // With a speed of 0.5 and a 0.02 second frame, this returns 0.01.
               return Time.deltaTime * Instance._currentGameplaySpeed; 
            }
            else
            {
                return Time.deltaTime;
            }
        }

        public static float GetSpeed()
        {
            if (Instance)
            {
                return Instance._currentGameplaySpeed;
            }
            else
            {
                return 1;
            }
        }

        public static void SetGameplaySpeed(float speed)
        {
            if (Instance)
            {
                Instance._currentGameplaySpeed = speed;
            }
        }
    }
}
