/*
 * Animates one float parameter on the character animator, which it reads from the manager's game
 * settings, from a start value to an end value along a curve, optionally after a delay. Update
 * waits until the game and main player are ready and looks up the animator on the first such
 * frame. After that, the debug key calls Trigger, which stops any running animation before
 * starting a new one. The coroutine overwrites parameterName and values.y, so a later plain
 * Trigger call reuses the last target it was given.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using brivatia;

public class Dummy_AnimParameter : MonoBehaviour
{
    [SerializeField] string parameterName;
    [SerializeField] float delay;
    [SerializeField] AnimationCurve animationCurve;
    [SerializeField] float duration = 1f;
    [Space]
    float lerpValue;
    float startLerpTime;
    bool isLerping;
    [SerializeField] Vector2 values = new Vector2(0, 1);
    [SerializeField] bool useDefaultCurve = true;
    [SerializeField] KeyCode debugKey = KeyCode.Space;

    StateDrivenCharacterBase johnState;
    Animator johnAnimator;

    public void Initialize()
    {
        // With useDefaultCurve set, any curve assigned in the Inspector is replaced by a 0-to-1
        // ease-in-out curve.
        if (useDefaultCurve)
        {
            Debug.Log("Animation Curve Was Empty!");
            animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        }

        johnState = AppManagerSomerville.singleton.gameSettings.stateDrivenCharacterBase;
        johnAnimator = johnState.ikManager.owningAnimator;
    }

    void Update()
    {
        if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            return;

        // The animator is looked up lazily on the first ready frame, and that frame does nothing
        // else.
        if (johnAnimator == null)
        {
            Initialize();
            return;
        }

        if (Input.GetKeyDown(debugKey))
        {
            Trigger();
        }
    }
    
    public void Trigger()
    {
        // The end value is written first, but the coroutine runs straight away up to its first
        // yield and overwrites it with the start value.
        johnAnimator.SetFloat(parameterName, values.y);
        StopAllCoroutines();
        StartCoroutine(AnimateParameter(parameterName, delay, values.x, values.y, duration));
    }

    public void Trigger(string _parameterName, float _delay, float _startValue, float _endValue, float _duration)
    {
        johnAnimator.SetFloat(parameterName, values.y);
        StopAllCoroutines();
        StartCoroutine(AnimateParameter(_parameterName, _delay, _startValue, _endValue, _duration));
    }

    void LogWarning()
    {
        Debug.LogWarning(
            "You're using a " + this +
            " component, this is just for AnimTest purposes. Don't use this in a proper build."
        );
    }

    IEnumerator AnimateParameter(string _parameterName, float _delay, float _startValue, float _endValue, float _duration)
    {
        parameterName = _parameterName;

        values.y = _endValue;

        johnAnimator.SetFloat(parameterName, _startValue);

        if (_delay != 0)
            yield return new WaitForSeconds(_delay);

        float journey = 0f;

        while (journey <= _duration)
        {
            journey += Time.deltaTime;

            // Clamping holds the last pass at 1. With a duration of 1 and a journey of 1.02, the
            // curve is evaluated at 1, so the parameter ends on the curve's final value.
            float percent = Mathf.Clamp01(journey / _duration);
            float curvePercent = (animationCurve.Evaluate(percent));

            lerpValue = Mathf.LerpUnclamped(_startValue, _endValue, curvePercent);

            johnAnimator.SetFloat(_parameterName, lerpValue);

            yield return null;
        }
    }
}
