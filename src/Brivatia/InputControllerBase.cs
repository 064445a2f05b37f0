/*
 * Base component for input controllers: two static helpers move stick values into and out of a
 * fixed 0.2 dead zone, and the virtual hooks return false or do nothing until a subclass overrides
 * them.
 */
using UnityEngine;

namespace brivatia
{
    public class InputControllerBase : MonoBehaviour
    {
        public static float RemoveDeadZone(float rawInput)
        {
            // The sign is split off and put back afterwards, so the remap works on magnitude only
            // and treats both stick directions alike.
            bool isNegInput = rawInput < 0f;
            float compensatedInput = Utils.RangeToRange(Mathf.Abs(rawInput), deadZone, 1f, 0f, 1f);

            if (isNegInput)
                return -compensatedInput;
            else
                return compensatedInput;
        }

        public static float AddInDeadZone(float input)
        {
            // Zero returns early so that no input stays zero rather than being lifted to the
            // dead-zone edge.
            if (input == 0f)
                return 0f;

            bool isNegInput = input < 0f;
            float compensatedInput = Utils.RangeToRange(Mathf.Abs(input), 0f, 1f, deadZone, 1f);
            if (isNegInput)
                return -compensatedInput;
            else
                return compensatedInput;
        }

        private const float deadZone = 0.2f;

        private void Start()
        {
        }

        public virtual bool IsCompatibleWithController(string controllerId)
        {
            return false;
        }

        public virtual void OnUpdate(float elapsed)
        {
        }

        public virtual void OnLateUpdate()
        {
        }

        public virtual void OnSetActive(bool active)
        {
        }
    }
}
