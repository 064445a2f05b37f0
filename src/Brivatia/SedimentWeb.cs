using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// A web of sediment strands filling a sphere of radius around this transform. It holds an
    /// amount of sediment (fill, 0 to 1) that light freezes, thaws, melts or shatters through the
    /// SedimentWebSystem; enabled webs are known to that system.
    /// </summary>
    public class SedimentWeb : MonoBehaviour
    {
        public enum Action
        {
            None,
            Freeze,
            Melt,
            Unfreeze,
            FreezeAndDestroy,
        }

        [Min(0f)] public float radius = 1f;
        [Range(0f, 1f)] public float fill = 1f;
        public bool isFrozen;
        [Tooltip("Fill per second lit liquid strands lose to melting light")]
        [Min(0f)] public float meltSpeed = 0.5f;

        private void OnEnable()
        {
            SedimentWebSystem.Register(this, true);
        }

        private void OnDisable()
        {
            SedimentWebSystem.Register(this, false);
        }

        /// <summary>
        /// Melting thaws a frozen web first and only then eats its fill; freezing and destroying
        /// shatters the web, leaving nothing.
        /// </summary>
        internal void ApplyLight(Action action, float deltaTime)
        {
            switch (action)
            {
                case Action.Freeze:
                    isFrozen = fill > 0f;
                    break;
                case Action.Unfreeze:
                    isFrozen = false;
                    break;
                case Action.Melt:
                    if (isFrozen)
                    {
                        isFrozen = false;
                    }
                    else
                    {
                        fill = Mathf.Max(fill - meltSpeed * deltaTime, 0f);
                    }
                    break;
                case Action.FreezeAndDestroy:
                    fill = 0f;
                    isFrozen = false;
                    break;
            }
        }
    }
}
