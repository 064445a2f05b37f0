/*
 * Every frame, reads one value from each listed interaction, reduces them to their maximum or
 * minimum, and pushes the result to every receiver registered under id. The serialized
 * interactions list is resolved into typed items only when the two list lengths differ. Nothing is
 * sent while resolution leaves the lengths mismatched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class SceneCommunicatorTransmitterInteractionLogicGate : MonoBehaviour
    {
        List<CharacterItemInteractionBase> items = new List<CharacterItemInteractionBase>();

        public enum eMode
        {
            None,
            SendMaximum,
            SendMinimum
        }

        [Header("Interactions we gather data from")] public List<Object> interactions;

        [Header("What do we do with all the data?")]
        public eMode mode = eMode.SendMaximum;

        [Header("Who we send our data to")] 
        public string id;

        void Update()
        {
            if (string.IsNullOrEmpty(id))
                return; // nothing to do

            // Resolution runs again only on a length mismatch, so the resolved list is reused from
            // frame to frame.
            if (interactions.Count != items.Count)
            {
                items = ReferencingUtils.ResolveListOfItems<CharacterItemInteractionBase>(interactions, true);
            }

            if (interactions.Count != items.Count)
                return; // failed

            // -1 marks "no value yet". If the list is empty, -1 is sent. If an item reports -1,
            // the next item's value replaces it regardless of mode.
            float data = -1;
            for (int i = 0; i < items.Count; i++)
            {
                var triggerData = items[i].GetTransmitterData();
                if (data == -1)
                    data = triggerData;
                else
                {
                    // Example with SendMaximum and values 0.2, 0.7, 0.4: data becomes 0.2, then
                    // 0.7, and stays 0.7. eMode.None takes the else branch, so it reduces like
                    // SendMinimum.
                    if (mode == eMode.SendMaximum)
                    {
                        if (triggerData > data) data = triggerData;
                    }
                    else
                    {
                        if (triggerData < data) data = triggerData;
                    }
                }
            }
            

            var receivers = SceneCommunicatorManager.Find(id);
            // Sends every frame, even when the combined value has not changed.
            foreach (var receiver in receivers)
            {
                if (receiver != this)
                    receiver.OnReceive(data);
            }
        }
    }
}
