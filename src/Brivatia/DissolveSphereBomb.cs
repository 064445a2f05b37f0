/*
 * Plays a one-shot dissolve over duration seconds. Each frame, a normalized time t drives the
 * material blend from startMat to endMat, the scale above baseScale, and the light range, each
 * through its own curve. When t reaches 1, endMat becomes the shared material and the object
 * deactivates. OnEnable resets progress and picks a random orientation, so the effect replays on
 * each activation.
 */
using UnityEngine;

namespace brivatia
{
    public class DissolveSphereBomb : MonoBehaviour
    {
        [SpaceAttribute, SerializeField] Material startMat;
        [SerializeField] Material endMat;
        [SerializeField] float duration = 1f;
        [SerializeField] AnimationCurve matCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SpaceAttribute, SerializeField] float baseScale = 5f;
        [SerializeField] float scaleFactor = 1f;
        [SerializeField] AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SpaceAttribute, SerializeField] float baseLightRange = 10f;
        [SerializeField] AnimationCurve lightRangeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SpaceAttribute, SerializeField] Renderer renderer;
        [SerializeField] Transform transform;
        [SerializeField] Light light;

        bool finished = false;
        float progress;

        void OnEnable()
        {
            progress = 0f;
            finished = false;
            transform.localEulerAngles = new Vector3(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360));
        }

        void Update()
        {
            if (finished) return;

            var dt = Time.deltaTime;

            // t is clamped, so duration 2 with progress 3 gives t=1. Progress is added after
            // sampling, so the first frame draws t=0 and the last frame draws the end values
            // before finishing.
            float t = Mathf.Clamp01(progress / duration);
            renderer.material.Lerp(startMat, endMat, matCurve.Evaluate(t));

            // For example, baseScale 5 and scaleFactor 1 with the curve at 0.5 give a uniform
            // scale of 5.5.
            transform.localScale = Vector3.one * (baseScale + (scaleFactor * scaleCurve.Evaluate(t)));

            light.range = baseLightRange * lightRangeCurve.Evaluate(t);

            progress += dt;
            if (t == 1)
            {
                finished = true;
                renderer.sharedMaterial = endMat;   // overwrite to disable instancing and transparent
                gameObject.SetActive(false);
            }
        }
    }
}
