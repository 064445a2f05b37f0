/*
 * Cycles a timed charge-and-burst effect. After interval seconds it plays the charge particles and
 * waits for them to stop, then activates the burst object and waits for that object to become
 * inactive before restarting the interval. Nothing here deactivates burst, so the cycle resumes
 * only when it turns inactive elsewhere.
 */
using UnityEngine;

namespace brivatia
{
    public class SolidyOnBeatDrone : MonoBehaviour
    {
        [SerializeField]
        private float interval = 3;
        [SerializeField]
        private ParticleSystem charge;
        [SerializeField]
        private GameObject burst;

        private float timer;

        private enum eState { INTERVAL, CHARGE, BURST }
        private eState currentState = eState.INTERVAL;

        private void Update()
        {
            switch (currentState)
            {
                case eState.INTERVAL:
                    timer += Time.deltaTime;
                    if (timer >= interval)
                    {
                        charge.Play();
                        currentState = eState.CHARGE;
                        timer = 0;
                    }
                    break;
                case eState.CHARGE:
                    // isPlaying turns false once the particle system has finished and has no live
                    // particles left.
                    if (!charge.isPlaying)
                    {
                        currentState = eState.BURST;
                        burst.SetActive(true);
                    }
                    break;
                case eState.BURST:
                    if (!burst.activeSelf)
                    {
                        currentState = eState.INTERVAL;
                        // The interval restarts from zero after each burst.
                        timer = 0;
                    }
                    break;
            }
        }
    }
}
