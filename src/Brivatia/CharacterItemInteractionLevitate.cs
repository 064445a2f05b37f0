/*
 * Makes a rigidbody levitate once charged with blue power, either by a client holding the
 * interaction input while its charge power is blue or by an IBluePowerSource that called Charge.
 * UpdateState goes from Idle to Charging, then after timeToCharge to Rising, which pushes the body
 * up with gravity on, and then to Hovering, which turns gravity off and lets it sink slowly.
 * Losing the charge, or the client straying too far from the bounding zone, goes through
 * StopCharging, which restores gravity, the regular material and Idle, and clears the client and
 * source.
 */
using UnityEngine;

namespace brivatia
{
    public class CharacterItemInteractionLevitate : CharacterItemInteractionBase, IBluePowerTarget
    {
        #region Interaction state machine

        private enum eState
        {
            Initializing,
            Idle,
            Charging,
            Rising,
            Hovering
        }
        #endregion

        #region Inspector fields

        [SerializeField] private Rigidbody rb;


        [Header("Blue Charge Power")]
        [SerializeField] private float timeToCharge = 1.0f;

        [SerializeField] private float timeStayingCharged = 4f;

        [Header("Visuals")]
        [SerializeField] private Renderer rend;
        [SerializeField] private Material regularMat;
        [SerializeField] private Material chargedMat;

        [Header("Movement")]
        [SerializeField] private float riseSpeed = 10.1f;
        [SerializeField] private float maxDistanceToJohn = 6;
        [SerializeField] private float maxLocalHeight = 10;


        #endregion


        #region PROPERTIES ------------------


        [HideInInspector]
        public bool charged = false;

        #endregion


        #region PUBLIC METHODS ---------------------

        public override bool IsAvailableForUse()
        {
            return base.IsAvailableForUse();
        }

        /// <summary>
        /// Busy whenever the state is not Idle, even without a client, and whenever a client is
        /// set.
        /// </summary>
        public override bool IsInUse => currentState != eState.Idle || currentClient;


        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            UpdateState(elapsed);
        }


        #endregion



        #region Signals

        /// <summary>
        /// Adds or removes this target in BluePowerTargetManager with the bounding zone, depending
        /// on register; always reports success.
        /// </summary>
        public override bool DoRegister(bool register)
        {
            BluePowerTargetManager.Register(this, boundingZone, register);
            return true; // yes we did indeed register
        }

        #endregion

        #region IBluePowerTarget

        IBluePowerSource powerSource;

        /// <summary>
        /// The source is kept so IsBeingCharged can poll it every update; an object already charged
        /// only stores it.
        /// </summary>
        public void Charge(IBluePowerSource source)
        {
            powerSource = source;
            if (!charged)
            {
                SetState(eState.Charging);
            }
        }

        #endregion

        #region PRIVATE METHODS ---------------------

        private void UpdateState(float deltaTime)
        {
            // The timer runs every update, and SetState zeroes it only when the state actually
            // changes.
            stateTimer += deltaTime;

            switch (currentState)
            {
                case eState.Initializing:
                {
                    SetState(eState.Idle);
                    break;
                }

                case eState.Idle:
                {
                    if (IsBeingCharged())
                        SetState(eState.Charging);

                    break;
                }

                case eState.Charging:
                {
                    if (!IsBeingCharged())
                    {
                        StopCharging();
                    }
                    else if (stateTimer >= timeToCharge)
                    {
                        charged = true;
                        rend.material = chargedMat;
                        
                        SetState(eState.Rising);
                    }
                    break;
                }

                case eState.Rising:
                {
                    Rise(deltaTime);
                    
                    // After timeStayingCharged the object hovers if the client and charge remain,
                    // otherwise it drops; reaching maxLocalHeight sooner also switches to
                    // hovering.
                    if (stateTimer >= timeStayingCharged)
                    {
                        if(ShouldFall())
                            StopCharging();
                        else
                        {
                            SetState(eState.Hovering);
                        }
                    }
                    else if(ReachedMaxHeight())
                    {
                        SetState(eState.Hovering);
                    }

                    break;
                }
                case eState.Hovering:
                {
                    Hover(deltaTime);
                    if(ShouldFall())
                        StopCharging();
                    break;
                }
            }
        }


        private void SetState(eState newState)
        {
            if (newState == currentState)
                return;

            currentState = newState;
            stateTimer = 0;
        }

        private void StopCharging()
        {
            charged = false;
            rend.material = regularMat;
            rb.useGravity = true;
            currentClient = null;
            powerSource = null;
            SetState(eState.Idle);
        }

        private void Rise(float deltaTime)
        {
            rb.useGravity = true;
            // An impulse of riseSpeed * mass * deltaTime changes velocity by riseSpeed *
            // deltaTime, an upward acceleration of riseSpeed acting against gravity, which stays
            // on.
            rb.AddForce(riseSpeed * rb.mass * deltaTime * Vector3.up, ForceMode.Impulse);
        }

        private void Hover(float deltaTime)
        {
            rb.useGravity = false;
            var currentVelocity = rb.velocity;
            // With gravity off, vertical velocity eases toward a descent of 0.1 per second at
            // riseSpeed / 4 per second, so upward drift left over from Rising is damped out.
            currentVelocity.y = Mathf.MoveTowards(currentVelocity.y, -0.1f, riseSpeed / 4 * deltaTime);
            rb.velocity = currentVelocity;
        }
        
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this holds for a client holding input with blue
        /// power, or for a stored source that reports charged.
        /// </summary>
        private bool IsBeingCharged() =>
            currentClient && HasRequiredInput(currentClient, false) && IsPowerBlue() ||
            ( powerSource != null && powerSource.IsCharged() );

        private bool IsPowerBlue()
        {
            EntityComponentChargePower epw = currentClient.GetEntityComponent<EntityComponentChargePower>();
            return epw && epw.currentPower == EntityComponentChargePower.Power.Blue;
        }

        private bool ShouldFall()
        {
            // Without a client this is always true, so a rise driven only by a power source ends
            // at timeStayingCharged and hovering ends at once. Distance is measured to the
            // bounding zone's nearest point, or to InteractionCentre when there is no zone.
            if (!currentClient || (currentClient.WorldPosition - (boundingZone? boundingZone.GetClosestPoint(currentClient.WorldPosition): InteractionCentre)).sqrMagnitude >= maxDistanceToJohn * maxDistanceToJohn)
                return true;

            if (!IsBeingCharged())
                return true;

            return false;
        }

        private bool ReachedMaxHeight()
        {
            // Local height, so measured relative to the body's parent.
            return rb.transform.localPosition.y >= maxLocalHeight;
        }

        #endregion


        #region Private fields

        private eState currentState = eState.Initializing;

        private float stateTimer;

        #endregion
    }
}
