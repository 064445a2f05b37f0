/*
 * Runs a one-shot inspector command. Choosing DestroyObject destroys targetA on the next frame and
 * clears the reference, and any action other than None is reset to None after one Update.
 */
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Obi/JSObiDebugger")]
    public class JSObiDebugger : MonoBehaviour
    {
        public enum eAction
        {
            None,
            DestroyObject
        }
        public eAction             actionToPerformNow = eAction.None;
        public GameObject          targetA;

        void Update()
        {
            if (actionToPerformNow == eAction.DestroyObject && targetA)
            {
                Destroy(targetA);
                targetA = null;
            }

            if (actionToPerformNow != eAction.None)
            {
                actionToPerformNow = eAction.None;
            }
        }
    }
}
