/*
 * Counts sweeps of the incoming value between range.x and range.y. Each value is routed to the
 * events tagged with the current sweep number and direction, and the count can optionally loop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class SceneCommunicatorReceiverBackAndForth : SceneCommunicatorReceiver
    {
        [Space]
        [MinMax(0, 1)]
        public Vector2 range = new Vector2(0, 1);

        [Space]
        [Tooltip("After how many back and forth should we go back to iteration 0? (Leave 0 if you don't want to loop)")]
        public int loopAfter;

        [Space]
        public List<IterationTransmitter> events = new List<IterationTransmitter>();

        /// <summary>
        /// reachedEnd and reachedStart count completed forward and return sweeps. Events are
        /// matched against count+1, so iteration numbers start at 1.
        /// </summary>
        private int reachedEnd;
        private bool wayBack;
        private int reachedStart;

        public override bool OnReceive(float data)
        {
            if(wayBack)
            {
                // Check for the iteration that we just did
                int count = events.Count;
                // Values are forwarded before the boundary test, so the value that reaches the end
                // still goes to the sweep it finishes.
                for(int i = 0; i < count; i++)
                {
                    if(events[i].isWayBack && events[i].iteration == reachedStart+1)
                    {
                        events[i].receiver.OnReceive(data);
                    }
                }

                if(data <= range.x)
                {
                    reachedStart++;
                    wayBack = false;

                    // A loopAfter of 0 never loops, because reachedStart is at least 1 here.
                    // Example with loopAfter 2 and range (0, 1): up to 1, down to 0, up again,
                    // then down again resets both counts, and the next rise uses the iteration 1
                    // events.
                    if(reachedStart == loopAfter)
                    {
                        reachedStart = reachedEnd = 0;
                    }
                }
            }
            else
            {
                // Check for the iteration that we just did
                int count = events.Count;
                for(int i = 0; i < count; i++)
                {
                    if(!events[i].isWayBack && events[i].iteration == reachedEnd+1)
                    {
                        events[i].receiver.OnReceive(data);
                    }
                }

                if(data >= range.y)
                {                        
                    reachedEnd++;
                    wayBack = true;
                }
            }
            return base.OnReceive(data);
        }

        public override void ForceValue(float data)
        {
            // Exactly 1 forces the last event in list order to 1. Any other value goes through
            // base.ForceValue, which calls this class's OnReceive and so advances the sweep state.
            if(data == 1)
            {
                events[events.Count-1].receiver.ForceValue(1);
            }
            else
            {
                base.ForceValue(data);
            }
        }

        [System.Serializable]
        public struct IterationTransmitter
        {
            public int iteration;
            [Tooltip("Are we going back from the end of Range to its start?")]
            public bool isWayBack;

            [AddButton( AddTo.NewChild )]
            public SceneCommunicatorParentReceiver receiver;
        }
    }
}
