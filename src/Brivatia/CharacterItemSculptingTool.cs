/*
 * Lets the owner sculpt, melt or debug sticky geometry while aiming. OnUpdate runs an Idle, Aiming
 * and SculptSediment state machine. In Aiming, a held sculpt, melt or debug control starts a
 * StickyCubeManager interaction in that mode. Each held frame updates both sticky managers, and
 * releasing the control ends the interaction. OnAimStart and OnAimEnd swap the objects shown when
 * aiming and when not.
 */
using UnityEngine;

namespace brivatia
{
    public class CharacterItemSculptingTool : CharacterItemBase
    {

        public GameObject activeWhenAiming;        
        public GameObject activeWhenNotAiming;
        
        public InputControllerSomerville.eControlType sculptAction =  InputControllerSomerville.eControlType.ContextActionPrimaryCharge;
        public InputControllerSomerville.eControlType meltAction =  InputControllerSomerville.eControlType.ContextActionSecondaryCharge;
        public InputControllerSomerville.eControlType debugAction = InputControllerSomerville.eControlType.ContextActionB;
        private float stateTimer = 0.0f;

        enum eState
        {
            None,
            Idle,
            Aiming,
            SculptSediment
        }
            
        /// <summary>
        /// Starts Idle. None is never stored here and serves only as the no-change marker in
        /// OnUpdate.
        /// </summary>
        private eState currentState = eState.Idle;
        /// <summary>
        /// The mode chosen on entering SculptSediment. Only that mode's control keeps the
        /// interaction going, so pressing another button mid-stroke does not change the mode.
        /// </summary>
        private StickyCubeManager.eMode currentMode = StickyCubeManager.eMode.Sculpting;

        public override void OnAimStart()
        {
            base.OnAimStart();
            UpdateObjects(true);
        }

        public override void OnAimEnd()
        {
            base.OnAimEnd();
            UpdateObjects(false);
        }
        /// <summary>
        /// Each object is null-checked, so either one can be left unset.
        /// </summary>
        private void UpdateObjects(bool isAiming)
        {
            if (activeWhenAiming)
            {
                activeWhenAiming.SetActive(isAiming);
            }
            if (activeWhenNotAiming)
            {
                activeWhenNotAiming.SetActive(!isAiming);
            }
        }

        /// <summary>
        /// Sculpting maps to sculptAction, Melting to meltAction, and any other mode falls back to
        /// debugAction.
        /// </summary>
        private bool GetInput(StickyCubeManager.eMode mode)
        {
            InputControllerSomerville.eControlType controlType = debugAction;
            if (mode == StickyCubeManager.eMode.Sculpting)
            {
                controlType = sculptAction;
            }
            else if (mode == StickyCubeManager.eMode.Melting)
            {
                controlType = meltAction;
            }

            return TestPlayerInputHeld(controlType);
        }
        public override void OnUpdate(float elapsed)
        {
            // None means stay in the current state. A transition resets stateTimer, otherwise it
            // accumulates.
            eState newState = eState.None;

            switch (currentState)
            {
                case eState.Idle:
                {
                    if (isBeingAimed)
                    {
                        newState = eState.Aiming;
                    }

                    break;
                }

                case eState.Aiming:
                {
                    if (!isBeingAimed)
                    {
                        newState = eState.Idle;
                        break;
                    }

                    // Sculpt is checked before melt and melt before debug, so when several
                    // controls are held the first in that order wins.
                    if (GetInput(StickyCubeManager.eMode.Sculpting))
                    {
                        currentMode= StickyCubeManager.eMode.Sculpting;
                        StartSculpting();
                        newState = eState.SculptSediment;
                    }
                    else if(GetInput(StickyCubeManager.eMode.Melting))
                    {
                        currentMode= StickyCubeManager.eMode.Melting;
                         StartSculpting();
                        newState = eState.SculptSediment;
                    }
                    else if (GetInput(StickyCubeManager.eMode.Debug))
                    {
                        currentMode= StickyCubeManager.eMode.Debug;
                         StartSculpting();
                        newState = eState.SculptSediment;
                    }
                    break;
                }

                case eState.SculptSediment:
                {
                    // Aiming is not checked here, so the interaction continues after aiming ends
                    // until the control is released.
                    if (!GetInput(currentMode))
                    {
                        EndSculpting();
                        newState = eState.Aiming;
                    }
                    else
                    {
                        UpdateSculpting(elapsed);
                    }

                    break;
                }
            }

            if (newState != eState.None)
            {
                currentState = newState;
                stateTimer = 0.0f;
            }
            else
            {
                stateTimer += elapsed;
            }
        }

        private bool TestPlayerInputHeld(InputControllerSomerville.eControlType action)
        {
            return (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(action, InputControllerSomerville.eTrigger.OnHeld));     
        }

        /// <summary>
        /// Only StickyCubeManager is told about the start. StickyBallManager receives the aim
        /// transform on each update and EndUserInteraction at the end.
        /// </summary>
        private void StartSculpting()
        {
            if (StickyCubeManager.singleton)
            {
                StickyCubeManager.singleton.StartUserInteraction(this, currentMode);
            }                                              
        }

        private void EndSculpting()
        {
            // Each manager is checked separately, and a missing singleton is skipped.
            if (StickyBallManager.singleton)
            {
                StickyBallManager.singleton.EndUserInteraction();
            }
            if (StickyCubeManager.singleton)
            {
                StickyCubeManager.singleton.EndUserInteraction(this);
            }
        }

        private void UpdateSculpting(float elapsed)
        {
            if (StickyBallManager.singleton)
            {
                // The current aimTransform is passed on every sculpting update.
                StickyBallManager.singleton.SetUserInteraction(aimTransform);
            }
            if (StickyCubeManager.singleton)
            {
                StickyCubeManager.singleton.OnUpdateInteraction(this);
            }  
        }
    }
}
