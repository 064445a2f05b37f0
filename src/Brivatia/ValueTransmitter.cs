/*
 * Moves a value from initialValue toward targetValue at 1 / timeToReach per second once the
 * execute mode allows it. Each frame the value goes out through OnTransmit and directly to the
 * listed receivers. At the target it restarts at 0 when loop is set, or otherwise stops until
 * re-enabled, since OnEnable resets the value and finished.
 */
using UnityEngine;

namespace brivatia
{
    public class ValueTransmitter : SceneCommunicatorTransmitter
    {
        public AppManagerSomerville.eExecuteMode mode = AppManagerSomerville.eExecuteMode.WaitTillPlayerCreated;
        public float targetValue = 1;
        [ConditionalHide(nameof(timeToReach), ConditionalHideAttribute.Comparer.GreaterThan, 0)]
        public float initialValue;
        public float timeToReach;
        public bool loop;
        public Object[] receivers;
        
        SceneCommunicatorReceiver[] _receivers;
        float currentValue;
        bool finished;

        void OnEnable()
        {
            finished = false;
            currentValue = initialValue;
        }

        void Update()
        {
            if (finished)
            {
                return;
            }

            if (!AppManagerSomerville.CanExecute(mode))
            {
                return;
            }

            // A time of zero jumps to the target in one frame. Otherwise, with an initial value of
            // 0, a target of 1 and timeToReach of 2, the value rises by 0.5 per second.
            if (timeToReach == 0)
            {
                currentValue = targetValue;
            }
            else
            {
                currentValue = Mathf.MoveTowards(currentValue, targetValue, Time.deltaTime / timeToReach);
            }

            OnTransmit(currentValue);
            
            if (receivers != null && receivers.Length > 0)
            {
                var receiversCount = receivers.Length;

                // Receivers are resolved only on the first frame that has a list. Entries that
                // fail to resolve stay empty and are skipped from then on.
                if (_receivers == null)
                {
                    _receivers = new SceneCommunicatorReceiver[receiversCount];

                    for (int i = 0; i < receiversCount; i++)
                    {
                        _receivers[i] = receivers[i].ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<SceneCommunicatorReceiver>();
                    }
                }
                
                for (int i = 0; i < receiversCount; i++)
                {
                    if (_receivers[i])
                    {
                        _receivers[i].OnReceive(currentValue);
                    }
                }
            }
            

            if (currentValue == targetValue)
            {
                if (loop)
                {
                    currentValue = 0; 
                }
                else
                {
                    finished = true;    
                }
            }
        }
    }
}
