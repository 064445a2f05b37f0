/*
 * Animates a single debug message for ageLimit seconds of unscaled time, then destroys it, and
 * OnDestroy tells DebugManager the message has ended. Each frame the position is rebuilt from the
 * position captured in Start. It adds a curve-shaped share of animationOffset and a stacking
 * offset that follows the index set through SetMessageOrderIndex, scaled by
 * DebugManager.singleton.messageGapOffset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{
    public class DebugMessageBase : MonoBehaviour
    {
        //
        // Params
        //
        public float ageLimit = 4;
        public UnityEngine.UI.Text textUI;
        public AnimationCurve animationCurve;
        public Vector3 animationOffset;
        public float messageOrderOffsetSpeed = 4f;

        //
        // State
        //
        float age;
        Vector3 originalPosition;
        int messageOrderIndex = 0;
        float messageOrderOffset = 0f;


        void OnDestroy()
        {
            DebugManager.OnMessageEnd(this);
        }
        void Start()
        {
            originalPosition = transform.localPosition;
            UpdateVisuals();
        }

        void Update()
        {
            float elapsed = Time.unscaledDeltaTime;
            // Unscaled time keeps messages ageing and expiring while the game is paused or slowed.
            age += elapsed;
            if (age >= ageLimit)
            {
                // Destroy is deferred to the end of the frame, so the rest of this Update still
                // runs once more.
                GameObject.Destroy(gameObject);
            }

            messageOrderOffset = Utils.ApproachPerFrame(messageOrderOffset, messageOrderIndex, elapsed*messageOrderOffsetSpeed);

            UpdateVisuals();
        }


        void UpdateVisuals()
        {
            // age/ageLimit maps the lifetime onto 0..1 for the curve, e.g. age 1 with ageLimit 4
            // samples it at 0.25.
            float frac = animationCurve.Evaluate(age / ageLimit);

            Vector3 newOffset = animationOffset * frac;
            newOffset += (messageOrderOffset * DebugManager.singleton.messageGapOffset);

            transform.localPosition = originalPosition + newOffset;
        }

        public virtual void SetText(string text)
        {
            if (textUI)
            {
                textUI.text = text;
            }
        }

        public void SetMessageOrderIndex(int index) { messageOrderIndex = index; }
    }
}
