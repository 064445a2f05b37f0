/*
 * Feeds the character animator a slopeDegrees value measured from the ground under the player.
 * Each ready frame casts a ray two units down from one unit above the player. The value is the
 * angle between the player's forward and the ground normal, minus 90. It is either passed straight
 * through or, with smooth on, eased toward over lerpTime seconds.
 */
using UnityEngine;
using brivatia;

public class Dummy_Inclines : MonoBehaviour
{
    public bool smooth;
    public float lerpTime = 1.0f;
    public float targetDegrees;
    public float currentDegrees;
    bool lerping;
    float currentLerpTime;
    float degreesDiff;
    float startValue, endValue;
    [SerializeField] LayerMask mask = 65792;
    bool initialized;
    Animator johnAnimator;
    Transform johnTransform;
    StateDrivenCharacterBase johnState;

    public void Initialize()
    {
        johnTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
        johnState = AppManagerSomerville.singleton.gameSettings.stateDrivenCharacterBase;
        johnAnimator = johnState.ikManager.owningAnimator;
        initialized = true;
    }

    private void Update()
    {
        if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            return;

        if (!initialized)
        {
            Initialize();
        }

        RaycastHit hit;

        // If the ray hits nothing, targetDegrees keeps its last value.
        if (Physics.Raycast(johnTransform.position + Vector3.up, Vector3.down, out hit, 2, mask))
        {
            // Less than 90 degrees is an incline, more than 90 is a decline, 90 is flat.
            targetDegrees = Vector3.Angle(johnTransform.forward, hit.normal) - 90;
        }
        degreesDiff = Mathf.Abs(targetDegrees - currentDegrees);
        
        if (smooth)
        {
            // An ease starts only when the gap exceeds one degree and no ease is running. Gaps of
            // one degree or less snap straight to the target.
            if (!lerping && degreesDiff > 1)
            {
                lerping = true;

                startValue = currentDegrees;
                endValue = targetDegrees;
                currentLerpTime = 0;

                LerpDegrees();
            }
            else if (degreesDiff > 1)
            {
                LerpDegrees();
            }
            else if (degreesDiff <= 1)
            {
                currentDegrees = targetDegrees;
                lerping = false;
            }
            johnAnimator.SetFloat("slopeDegrees", currentDegrees);
        }
        else
        {
            johnAnimator.SetFloat("slopeDegrees", targetDegrees);
        }
    }

    void LerpDegrees()
    {
        // increment timer once per frame
        currentLerpTime += Time.deltaTime;
        // Clamping to lerpTime makes the ease end exactly on endValue. endValue is fixed when the
        // ease starts, so a target that changes during the ease is only reached by a later ease.
        if (currentLerpTime > lerpTime)
        {
            currentLerpTime = lerpTime;
            lerping = false;
        }

        // lerp!
        float perc = currentLerpTime / lerpTime;
        currentDegrees = Mathf.Lerp(startValue, endValue, perc);
    }
}
