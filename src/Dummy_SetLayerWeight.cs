/*
 * Drives one animator layer's weight on the player while the player is inside the ZoneBase on this
 * object, stepping through ramp-up, hold, ramp-down and hold phases. Leaving the zone zeroes the
 * weight and resets the phase, so the next entry starts over.
 */
using System;
using brivatia;
using UnityEngine;

[RequireComponent(typeof(ZoneBase))]
public class Dummy_SetLayerWeight : MonoBehaviour {


    [SerializeField]
    private string layerName = default;
    [SerializeField, Range(0, 1)] 
    private float layerWeight;
    private ZoneBase zone;
    private float value;

    private bool initialized;
    private bool isInside;

    private EntityBase target;
    private Transform targetTransform;
    private Animator targetAnimator;

    [SerializeField] 
    private bool loop, bothWays;
    
    [SerializeField] 
    private float lerpForwardTime, lerpBackwardsTime, holdMaxTime, holdMinTime;
    
    private int lerpStep;
    private float startLerpTime;
    private bool isLerping, playedOnce;

    
    public void Initialize() {
        targetTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
        zone = GetComponent<ZoneBase>();
        
        initialized = true;
    }
    
    public void Update() {
        if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            return;
        
        if (!initialized)
            Initialize();

        // The animator is looked up under the player transform only while none is cached.
        if (targetAnimator == null) {
            GetCurrentAnimator();
        }

        if (zone.IsInside(targetTransform.position)) {
            isInside = true;
            ComputeValue();
            SetLayerWeight(value);
        } else {
            isInside = false;
            isLerping = false;
            playedOnce = false;
            lerpStep = 0;

            value = 0;
            SetLayerWeight(value);
        }
    }

    private void GetCurrentAnimator() {
        targetAnimator = targetTransform.GetComponentInChildren<Animator>();
    }
    
    private void SetLayerWeight(float _weight) {
        var layer = targetAnimator.GetLayerIndex(layerName);
        targetAnimator.SetLayerWeight(layer, _weight);
    }
    
    /// <summary>
    /// lerpStep runs 0 to 1 one-way, or 0 to 3 with bothWays. Once playedOnce is set, value freezes
    /// at its last result: layerWeight one-way, 0 with bothWays. loop clears playedOnce every
    /// frame, so the cycle repeats while inside.
    /// </summary>
    private void ComputeValue() {

        // Each step restarts its own clock: LerpValue clears isLerping when a step ends, and the
        // next call stamps a fresh start time.
        if (!isLerping) {
            startLerpTime = Time.time;
            isLerping = true;
        }

        if (loop)
            playedOnce = false;
        
        if (!playedOnce) {
            switch (lerpStep) {
                case 0:
                    LerpValue(0, layerWeight, lerpForwardTime);
                    break;
                case 1:
                    // Without bothWays, playedOnce is set on the first frame of this hold, so the
                    // hold lasts one frame unless loop is on.
                    LerpValue(layerWeight, layerWeight, holdMaxTime);
                    if (!bothWays)
                        playedOnce = true;
                    break;
                case 2:
                    LerpValue(layerWeight, 0, lerpBackwardsTime);
                    break;
                case 3:
                    LerpValue(0, 0, holdMinTime);
                    playedOnce = true;
                    break;
            }
        }
    }
    
    private void LerpValue(float _startValue, float _endValue, float _lerpTime) {
        
        var currentLerpTime = Time.time - startLerpTime;
        
        // Lerp clamps t to 0..1, so overshooting the step time holds the end value; a zero step
        // time takes the end value at once, and the step advances on the same frame.
        value = Mathf.Lerp(_startValue, _endValue, _lerpTime > 0f ? currentLerpTime / _lerpTime : 1f);
        
        // Example: lerpForwardTime 2 and layerWeight 0.8 give 0.4 after one second; at two seconds
        // the step advances and wraps modulo 4 or 2.
        if (currentLerpTime >= _lerpTime)
        {
            lerpStep++;
            
            if (bothWays)
                lerpStep %= 4;
            else lerpStep %= 2;
            isLerping = false;
        }
    }
}
