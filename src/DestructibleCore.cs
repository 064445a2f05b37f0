using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
    public class DestructibleCore : MonoBehaviour
    {
        enum State
        {
            Neutral,
            Retaliate_Blue,
            Retaliate_Red
        }

        [SerializeField] float reactionTime = .5f;
        [SerializeField] float breakMagnitude = 2;
        [SerializeField] float significantThreshold = .3f;
        [Space][SerializeField] float speed = 4;
        [SerializeField] float gravityForce = 10;
        [SerializeField] float catchUpSpeed = .5f;
        [SerializeField] float resetCatchUpSpeed = .8f;
        [SerializeField] float baseResetSpeed = 10;
        [SerializeField] float resetIntensityModifier = .7f;
        [SerializeField] float colourSpeed = 4;
        [SerializeField] ChargeLight chargeLight;
        [SerializeField] GameObject enableOnBreak, disableOnBreak;
        [Space]
        [SerializeField][Range(-1, 1)] float currentValue;
        [SerializeField] float shakeFactor = 1;
        [Header("Shakiness")][SerializeField] Transform pivot;
        [Header("Visuals")][SerializeField] Renderer coreRenderer;
        [SerializeField] Material neutralMat, blueMat, redMat;
        [SerializeField] Material maxBlueMat, maxRedMat;
        [Space][SerializeField] ParticleSystem coreChargeParticles;
        [SerializeField] Color blueCoreCharge, redCoreCharge;
        [Space][SerializeField] Light fakeLight;
        public bool IsBroken { get; private set; }
        State currentState;
        float gravity, currentForce;
        float resetSpeed;
        State reactionTarget;
        float reactionTimer;

        void Awake()
        {
            resetSpeed = baseResetSpeed;
        }

        bool negative;

        void Update()
        {
            float dT = Time.deltaTime;
            float currentPower = chargeLight.CurrentPowerValue();
            switch (chargeLight.currentCharge)
            {
                case EntityComponentChargePower.Power.None:
                    currentPower = 1 - currentPower;
                    // No charge inverts the power value, and Blue negates it, so blue pushes currentValue below zero
                    // and red pushes it above.
                    break;
                case EntityComponentChargePower.Power.Blue:
                    negative = true;
                    currentPower = -currentPower;
                    break;
                case EntityComponentChargePower.Power.Red:
                    negative = false;
                    break;
            }
            var main = coreChargeParticles.main;
            float stateParticlesTarget = 0;
            switch (currentState)
            {
                case State.Neutral:
                    main.startColor = (Color)Vector4.MoveTowards(main.startColor.color, Color.white, speed * dT);
                    break;
                case State.Retaliate_Blue:
                    stateParticlesTarget = -1;
                    main.startColor = (Color)Vector4.MoveTowards(main.startColor.color, blueCoreCharge, speed * dT);
                    break;
                case State.Retaliate_Red:
                    main.startColor = (Color)Vector4.MoveTowards(main.startColor.color, redCoreCharge, speed * dT);
                    stateParticlesTarget = 1;
                    break;
            }
            float combinedForce = currentPower + stateParticlesTarget; //Do it separately so we can base reset of effect of other values
            float RESET_SPEED = baseResetSpeed;
            if (combinedForce != 0) //Some charge - reset faster
            {
                RESET_SPEED *= resetIntensityModifier;
                resetSpeed = Mathf.MoveTowards(resetSpeed, RESET_SPEED, resetCatchUpSpeed * dT);
                gravity = -currentValue; //Reset faster
            }
            else
            {
                resetSpeed = Mathf.MoveTowards(resetSpeed, RESET_SPEED, resetCatchUpSpeed * dT);
                gravity -= (resetSpeed * gravity + currentValue * gravityForce) * dT;
                if (Mathf.Abs(gravity) > 1)
                    gravity = Mathf.Sign(gravity);
            }
            currentForce = Mathf.MoveTowards(currentForce, combinedForce + gravity, catchUpSpeed * dT);
            currentValue += currentForce * speed * dT;
            if (currentValue > 0)
                fakeLight.color = Color.Lerp(Color.white, redCoreCharge, currentValue);
            else
                fakeLight.color = Color.Lerp(Color.white, blueCoreCharge, -currentValue);
            State nextTarget = reactionTarget;
            if (currentValue > significantThreshold && currentPower > 0)
                nextTarget = State.Retaliate_Blue;
            else if (currentValue < -significantThreshold && currentPower < 0)
                nextTarget = State.Retaliate_Red;
            else if (currentPower == 0)
                nextTarget = State.Neutral;
            if (reactionTarget != nextTarget) //If different, reset counter to new target state
            {
                reactionTimer = 0;
                reactionTarget = nextTarget;
            }
            if (reactionTarget != currentState) //there is a mismatch, otherwise we dont care
            {
                //Delay switch slightly: it still checks to see if we are dealing with the same power colour
                // A change of target restarts the timer, so the state only switches after the same target has held
                // for reactionTime.
                if (reactionTimer >= reactionTime) //Immediate happens if its zero
                {
                    currentState = reactionTarget;
                }
                reactionTimer += Time.deltaTime;
            }
            //Shake first
            float shakeStrength = Mathf.Abs(currentValue);
            if (shakeStrength > 0)
            {
                //shake factor is the multiplier
                // InverseLerp clamps, so there is no shake until |currentValue| passes 1; with breakMagnitude 2, a
                // value of 1.5 gives 0.5 * shakeFactor.
                float magnitude = Mathf.InverseLerp(1, breakMagnitude, shakeStrength) * shakeFactor; //Adjust this depending on distance between 1 and breakMagnitude - which is max
                // Random.value is 0..1, so the offset is always toward positive x, y and z, never centered on the
                // pivot.
                pivot.localPosition = new Vector3(UnityEngine.Random.value * magnitude, UnityEngine.Random.value * magnitude, UnityEngine.Random.value * magnitude);
            }
            else
            {
                pivot.localPosition = Vector3.zero;
            }
            if (shakeStrength > breakMagnitude) //BREAK!
            {
                IsBroken = true; //Turn off so outer shell has no more operations to perform
                // Disabling the component stops Update, so breaking happens once and the state is frozen from then
                // on.
                this.enabled = false;
                enableOnBreak.SetActive(true);
                disableOnBreak.SetActive(false);
            }
            //Visuals
            //Material gradient
            if (currentValue > 1) //This is very simple, if you are ever greater than 1 you are just mat closest to break
            {
                coreRenderer.material.Lerp(redMat, maxRedMat, (currentValue - 1) / (breakMagnitude - 1));
            }
            else if (currentValue > 0)
            {
                coreRenderer.material.Lerp(neutralMat, redMat, currentValue);
            }
            else if (currentValue < -1) //This is very simple, if you are ever less than -1 you are just mat closest to break
            {
                coreRenderer.material.Lerp(blueMat, maxBlueMat, -(currentValue + 1) / (breakMagnitude - 1));
            }
            else if (currentValue < 0)
            {
                coreRenderer.material.Lerp(neutralMat, blueMat, -currentValue);
            }
        }
    }
}
