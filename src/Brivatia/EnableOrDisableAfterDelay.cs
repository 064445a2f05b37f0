/*
 * After a delay of `time` seconds from each enable, passes every listed object to
 * Utils.EnsureActive, with true for the enable list and false for the disable list; disabling the
 * component cancels the pending call, so it never fires while the component is off.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivatia;

namespace brivatia
{
    public class EnableOrDisableAfterDelay: MonoBehaviour
    {
        public float time;
        public List<GameObject> objectsToEnable = new List<GameObject>();
        public List<GameObject> objectsToDisable = new List<GameObject>();

        void OnEnable()
        {
            // Invoke schedules by method name, so renaming DoAction breaks this call and
            // CancelInvoke without a compile error, and each re-enable restarts the full delay.
            Invoke("DoAction", time);
        }

        void OnDisable()
        {
            CancelInvoke("DoAction");
        }

        void DoAction()
        {
            if (objectsToEnable != null && objectsToEnable.Count > 0)
            {
                foreach (GameObject obj in objectsToEnable)
                {
                    Utils.EnsureActive(obj, true);
                }
            }

            if (objectsToDisable != null && objectsToDisable.Count > 0)
            {
                foreach (GameObject obj in objectsToDisable)
                {
                    Utils.EnsureActive(obj, false);
                }
            }
        }
    }
}
