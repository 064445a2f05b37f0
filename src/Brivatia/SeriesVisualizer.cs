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
            return Mathf.Max(1 - (1 - x) * x, .1f);
        }

        void OnValidate()
        {
            curve = new AnimationCurve();
            for (float a = 0, b = startValue; a < iterations; a++)
            {
                b = f(b);
                curve.AddKey(a / (iterations - 1), b);
            }
        }
    }
}
