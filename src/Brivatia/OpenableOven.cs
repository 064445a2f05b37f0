/*
 * Rotates an oven door about its local X axis, up to 90 degrees at full curved openness.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableOven : OpenableBase
    {
        [SerializeField] private Transform doorHinge;

        protected override void AnimateOpenable()
        {
            doorHinge.localEulerAngles = Vector3.right * animCurve.Evaluate(openness) * 90;
        }
    }
}
