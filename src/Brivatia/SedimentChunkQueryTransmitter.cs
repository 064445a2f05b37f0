/*
 * Each frame, once the game is ready and a chunk query volume is set, forwards the proportion of
 * nodes with any fill from each finished async query to the base transmitter and to every assigned
 * receiver.
 */
using UnityEngine;

namespace Brivatia
{
    public class SedimentChunkQueryTransmitter : SceneCommunicatorTransmitter
    {
        [AddButton(AddTo.Self)]
        public SedimentChunkQueryVolume queryVolume;
        public SceneCommunicatorReceiver[] receivers = new SceneCommunicatorReceiver[0];


        void Update()
        {
            if (!AppManagerSomerville.IsGameReady || !queryVolume)
            {
                return;
            }

            SedimentChunk.QueryResult queryResult;
            if (queryVolume.TryGetAsyncQueryResult(out queryResult))
            {
                OnTransmit(queryResult.nodesWithAnyFillProportion);

                for (int i = 0, c = receivers.Length; i < c; ++i)
                {
                    // Empty receiver slots are skipped.
                    if(!receivers[i])
                    {
                        continue;
                    }

                    receivers[i].OnReceive(queryResult.nodesWithAnyFillProportion);
                }
            }
        }
    }
}
