/*
 * Inspector attribute holding a decibel range; the minimum defaults to -80 and the maximum to 0.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace brivatia
{
    public class DecibelSliderAttribute : PropertyAttribute
    {
        public float MinDecibelValue = -80.0f;
        public float MaxDecibelValue;
    }
}
