/*
 * Copies this component's enabled state onto the object the named reference resolves to, and does
 * nothing when no object comes back.
 */
using UnityEngine;

namespace brivatia
{
    public class ReferenceInstanceActivator : MonoBehaviour
    {
        public NamedReference namedReference;
        
        private void OnEnable()
        {
            var go = namedReference.GetInstanceObject(false);
            if (go)
            {
                go.SetActive(true);
            }
        }

        private void OnDisable()
        {
            var go = namedReference.GetInstanceObject(false);
            if (go)
            {
                go.SetActive(false);
            }
        }
    }
}
