/*
 * Toggles two GameObject lists when a value falls inside activationRange: itemsToDisable are
 * deactivated and itemsToEnable are activated. Outside the range the same lists are flipped back
 * if reverseActionsWhenNotActive is set. A single-use activator disables itself after firing in
 * play mode, and from then on isActiveAndEnabled turns every value away.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    public class SceneCommunicatorReceiverActivator : SceneCommunicatorReceiver
    {
        [Header("When to enable the activator")]
        [MinMax(0, 1)]
        public Vector2 activationRange = new Vector2(1, 1);

        [Space]
        [Tooltip("If this should activate everytime trigger threshold is received set this false")]
        [FormerlySerializedAs("disableOnceActivated")]
        public bool singleUse;
        [Tooltip("If you want to disable, enabled items when not active set this to true")]
        public bool reverseActionsWhenNotActive = true;

        [Header("Items to enable and disable")]
        public GameObject[] itemsToEnable = new GameObject[0];
        public GameObject[] itemsToDisable = new GameObject[0];

        public override bool OnReceive(float data)
        {
            if(!isActiveAndEnabled)
            {
                return false;
            }

            // Example with range (0.5, 1): 0.7 activates and returns true. 0.2 reverses and
            // returns true only when reverseActionsWhenNotActive is set; otherwise it returns
            // false and changes nothing.
            if(data >= activationRange.x && data <= activationRange.y)
            {
                DoAction(true);
                if(singleUse && Application.isPlaying) enabled = false;
                return true;
            }
            else if(reverseActionsWhenNotActive)
            {
                DoAction(false);
                return true;
            }
            return false;
        }

        private void DoAction(bool active)
        {
            int count = itemsToDisable.Length;
            for(int i = 0; i < count; i++)
            {
                GameObject item = itemsToDisable[i];
                if(Utils.EnsureActive(item, ! active))
                {
                    // Runs only when EnsureActive returns true. The flag follows the list, false
                    // here and true below, whichever way active points.
                    HelperEditorSettings.UpdateObjectComments_ObjectEnabled(gameObject, item, false);
                }
            }
            count = itemsToEnable.Length;
            for(int i = 0; i < count; i++)
            {
                GameObject item = itemsToEnable[i];
                if(Utils.EnsureActive(item, active))
                {
                    HelperEditorSettings.UpdateObjectComments_ObjectEnabled(gameObject, item, true);
                }
            }
        }
    }
}
