/*
 * Keeps a 0-to-1 on amount that each frame is stepped toward isWantedOn, using
 * Utils.ApproachPerFrame with a step of unscaled elapsed time times animSpeed. GetAnimOn returns
 * that amount eased through a sine curve, and the script also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    [ExecuteInEditMode]
    public class UIItemBase : MonoBehaviour
    {
        public bool isWantedOn = true;

        void Start()
        {
            if (!UnityMenuManager.UseSlidingAnimation)
            {
                // Without sliding, the per-frame step becomes 10000 times the elapsed time instead
                // of 2.
                animSpeed = 10000;
            }
            DoUpdate(0);
        }

        void Update()
        {
            float elapsed = Time.unscaledDeltaTime;
            DoUpdate(elapsed);
        }

        float currentWanted;
        float animSpeed = 2f;
        protected virtual void DoUpdate(float elapsed)
        {
            currentWanted = Utils.ApproachPerFrame(currentWanted, isWantedOn ? 1 : 0, elapsed * animSpeed);
        }

        public float GetAnimOn()
        {
            return CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, currentWanted);
        }
    }
}
