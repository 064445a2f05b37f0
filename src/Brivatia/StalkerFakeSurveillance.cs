/*
 * Runs a looping state machine that drops a dummy figure when any target is lit by the watch
 * lights, then raises it again. In Surveillance it tests every resolved target against every
 * light, and a hit switches the lights off and starts the drop. The figure then moves down over
 * one second, waits 3.5 seconds, moves back up over one second and switches the lights on to
 * resume watching. Targets are resolved in place on the first frame the game and main player are
 * ready.
 */
using System.Collections.Generic;
using UnityEngine;
using brivatia;
using Object = UnityEngine.Object;

namespace brivatia
{
    public class StalkerFakeSurveillance : MonoBehaviour
    {
        private enum eState
        {
            None,
            Surveillance,
            GoingDown,
            Chillin,
            GoingUp
        }
        
        /// <summary>
        /// A target counts as spotted when the highest value from any one light reaches this
        /// threshold.
        /// </summary>
        public float minSpotValue = 0.5f;

        public Transform dummyStalker;
        
        [Space,ScenePoint]
        public Vector3 upPosition;
        [ScenePoint]
        public Vector3 downPosition;
        
        public List<Object> targets = new List<Object>();

        [Space]
        public ChargeLight[] lights;

        eState currentState = eState.Surveillance;

        float stateLife = 0f;
        private const float timeToMove = 1f;
        private const float timeChillinDownThere = 3.5f;

        private bool initialised;
        
        
        void Initialise()
        {
            for (int i = 0; i < targets.Count; i++)
            {
                // Replaces each entry with its resolved Rigidbody, which the Surveillance loop
                // then reads through a cast.
                targets[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Rigidbody>(targets[i]);
            }

            initialised = true;
        }

        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;
            if(!initialised)
                Initialise();
            
            eState nextState = eState.None;

            // Check for player in volume/light
            switch (currentState)
            {
                case eState.Surveillance:
                    bool playerInside = false;
                    foreach (Rigidbody target in targets)
                    {
                        if (target)
                        {
                            foreach (var light in lights)
                            {
                                if (light.GetLightValue(target).Max >= minSpotValue)
                                {
                                    playerInside = true;
                                    nextState = eState.GoingDown;
                                    EnableLights(false);
                                    // Stops at the first hit; the check after this loop ends the
                                    // loop over targets too.
                                    break;
                                }
                            }

                            if (playerInside)
                                break;
                        }
                    }

                    break;
                
                
                case eState.GoingDown:
                    // Lerp clamps its factor, so the last frame, with stateLife just over one
                    // second, lands exactly on downPosition.
                    dummyStalker.position = Vector3.Lerp(upPosition, downPosition, stateLife / timeToMove);
                    if (stateLife > timeToMove)
                        nextState = eState.Chillin;
                    break;
                
                case eState.Chillin:
                    if (stateLife > timeChillinDownThere)
                        nextState = eState.GoingUp;
                    break;
                
                
                case eState.GoingUp:
                    dummyStalker.position = Vector3.Lerp(downPosition, upPosition, stateLife / timeToMove);
                    if (stateLife > timeToMove)
                    {
                        nextState = eState.Surveillance;
                        EnableLights(true);
                    }
                    break;
            }
            
            // Time is added after the state logic, so each state's first frame runs with stateLife
            // at 0; any transition then resets it.
            stateLife += Time.deltaTime;

            if (nextState != eState.None)
            {
                currentState = nextState;
                stateLife = 0f;
            }
        }

        void EnableLights(bool enable)
        {
            foreach (var charge in lights)
            {
                charge.gameObject.SetActive(enable);
            }
        }
    }
}
