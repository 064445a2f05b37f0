/*
 * Swings two doors in opposite directions about their local Y axes, each reaching 90 degrees when
 * the curved openness is 1.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableCupboard : OpenableBase
    {
        [SerializeField] private Transform doorHingeLeft;
        [SerializeField] private Transform doorHingeRight;

        protected override void AnimateOpenable()
        {
            doorHingeLeft.localEulerAngles = Vector3.up * animCurve.Evaluate(openness) * 90;
            doorHingeRight.localEulerAngles = Vector3.up * animCurve.Evaluate(openness) * -90;
        }
    }
}
