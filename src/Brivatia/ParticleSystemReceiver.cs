/*
 * Plays, stops and tunes a particle system from received values. Entering activationRange plays
 * it, leaving stops it, and optional emission and speed ranges are lerped by the raw value. With
 * stopWhenIdle set, LateUpdate stops the system once no value has arrived for idleTimeLimit
 * seconds, and the next in-range value plays it again.
 */
using System;
using UnityEngine;

namespace brivatia
{
    public class ParticleSystemReceiver : SceneCommunicatorReceiver
    {
        [Space]
        [SerializeField, AddButton(AddTo.Self)] ParticleSystem particles;
        public MinMax activationRange = new MinMax(1,1);
        [Space]
        public bool playWhenEnteringRange = true;
        public bool stopWhenExitingRange = true;
        public bool stopWhenIdle = false;
        [ConditionalHide(nameof(stopWhenIdle))]
        public float idleTimeLimit = .1f;
        [Space]
        public MinMax emissionRate = new MinMax(0,0);
        public MinMax timeScale = new MinMax(0,0);

        bool inRange;
        bool idle;
        float timeSinceReceived;

        public override bool OnReceive(float data)
        {
            if (activationRange.Contains(data))
            {
                if (playWhenEnteringRange)
                {
                    // Plays on entry into the range, or when values come back after an idle stop.
                    // Repeated in-range values otherwise leave it playing.
                    if (!inRange || (stopWhenIdle && idle))
                    {
                        particles.Play();
                    }
                }
                inRange = true;
            }
            else
            {
                if (inRange && stopWhenExitingRange)
                {
                    particles.Stop();
                }
                inRange = false;
            }

            // A 0..0 range means the setting is not in use and the system's own emission rate is
            // left as is; timeScale below works the same way.
            if (emissionRate.min != 0 || emissionRate.max != 0)
            {
                var emission = particles.emission;
                emission.rateOverTimeMultiplier = emissionRate.Lerp(data);
            }

            if (timeScale.min != 0 || timeScale.max != 0)
            {
                var main = particles.main;
                main.simulationSpeed = timeScale.Lerp(data);
            }

            timeSinceReceived = 0;
            idle = false;

            return true;
        }

        public void LateUpdate()
        {
            if (stopWhenIdle)
            {
                timeSinceReceived += Time.deltaTime;

                // Once past the limit, Stop is called every frame until OnReceive resets the
                // timer.
                if (timeSinceReceived >= idleTimeLimit)
                {
                    idle = true;
                    particles.Stop();
                }
            }
        }

        void OnValidate()
        {
            if (!particles)
            {
                particles = GetComponent<ParticleSystem>();
            }
        }
    }
}
