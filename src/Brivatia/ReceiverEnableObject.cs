/*
 * Activates a set of objects when the value rises above threshold and deactivates them when it
 * falls below it.
 */
using UnityEngine;

namespace brivatia
{
    public class ReceiverEnableObject : BaseReceiver
    {

        [Range(0, 1)]
        [SerializeField] private float threshold = 0.9f;

        [SerializeField] private GameObject[] targets;

        private bool active;
        public override void SetValue(float openness)
        {
            // active makes each change happen only on a crossing; a value equal to threshold
            // changes nothing, and the targets are untouched until the first rise.
            if(openness > threshold && !active)
            {
                foreach(GameObject go in targets)
                {
                    go.SetActive(true);
                }
                active = true;
            }
            else if(openness < threshold && active)
            {
                foreach (GameObject go in targets)
                {
                    go.SetActive(false);
                }
                active = false;
            }
        }
    }
}
