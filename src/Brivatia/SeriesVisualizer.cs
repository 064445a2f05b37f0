/*
 * Fills an inspector curve with successive values from applying f repeatedly, starting at
 * startValue, so the series can be viewed.
 */
using UnityEngine;

namespace brivatia
{
    public class SeriesVisualizer : MonoBehaviour
    {
        [SerializeField] AnimationCurve curve = new AnimationCurve();
        [SerializeField] float iterations = 10;
        [SerializeField] float startValue;

        float f(float x)
        {
            // f(x) = 1 - x + x², floored at 0.1. For example, f(0) = 1 and f(1) = 1.
            return Mathf.Max(1 - (1 - x) * x, .1f);
        }

        void OnValidate()
        {
            curve = new AnimationCurve();
            for (float iteration = 0, value = startValue; iteration < iterations; iteration++)
            {
                value = f(value);
                // Dividing by iterations - 1 spreads the keys across x from 0 to 1. With 10
                // iterations they fall at 0, 1/9, …, 1.
                curve.AddKey(iteration / (iterations - 1), value);
            }
        }
    }
}
