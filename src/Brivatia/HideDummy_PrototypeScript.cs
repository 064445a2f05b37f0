/*
 * Hides and shows the dummy of a DummyAnimator by toggling the dummy's GameObject; other code or
 * events call HideDummy and UnhideDummy, and Start falls back to a DummyAnimator on this same
 * GameObject when none is assigned.
 */
using Brivatia;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;

namespace brivatia
{
    public class HideDummy_PrototypeScript : MonoBehaviour
    {
        [Tooltip("If none is supplied, it looks for one on this GameObject.")]
        public DummyAnimator dummyAnimator;

        void Start()
        {
            // The lookup runs once, so an animator added after Start is not picked up.
            if (dummyAnimator == null)
            {
                dummyAnimator = GetComponent<DummyAnimator>();
            }
        }

        public void HideDummy()
        {
            // Both checks make the call do nothing when there is no animator or no dummy.
            if (dummyAnimator != null)
            {
                if (dummyAnimator.dummy != null)
                {
                    dummyAnimator.dummy.gameObject.SetActive(false);
                }
            }
        }

        public void UnhideDummy()
        {
            if (dummyAnimator != null)
            {
                if (dummyAnimator.dummy != null)
                {
                    dummyAnimator.dummy.gameObject.SetActive(true);
                }
            }
        }
    }
}
