using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Sends a value to dynamic listeners, serialized local receivers, then every receiver found
    /// under id, in that order.
    /// </summary>
    public class SceneCommunicatorTransmitter : MonoBehaviour
    {
        [Header("Who we send our data to")]
        public string id;

        [Tooltip("Optional list of receivers that can be directly referenced - ideal for prefabs")]
        public SceneCommunicatorReceiver[] localReceivers;
        
        /// <summary>
        /// Created lazily on the first AddListener, so it stays null until something subscribes.
        /// </summary>
        List<LogicCommand_TransmitterValue> listeners;
        
        /// <summary>
        /// Returns how many id receivers accepted the value; listeners and local receivers are not
        /// counted, and an empty id gives 0.
        /// </summary>
        public virtual int OnTransmit( float data )
        {
            
            // First notify any local listeners
            if (listeners != null)
            {
                for (var i = 0; i < listeners.Count; i++)
                {
                    var listener = listeners[i];
                    // Unity null check, which also skips listeners destroyed without being
                    // removed.
                    if (listener)
                    {
                        listener.OnReceive( this, data);
                    }
                }
            }

            // also  notify any local receivers that are referenced from a serialized field (the above are added dynamically)
            if (localReceivers != null)
            {
                for (var i = 0; i < localReceivers.Length; i++)
                {
                    var receiver = localReceivers[i];
                    if (receiver)
                    {
                        receiver.OnReceive( data);
                    }
                }
            }

            // an empty Id field is valid and just means transmitter deals with it self
            if (string.IsNullOrEmpty(id))
                return 0;

            
         
            // Now transmit to whoever is interested

            int transmitted = 0;
            var receivers = SceneCommunicatorManager.Find(id);
            for (int i = 0; i < receivers.Count; i++)
            {
                var receiver = receivers[i];
                // The Object cast makes this a reference check, so a transmitter that also
                // receives under its own id is not called back.
                if (receiver && receiver != this)
                {
                   var isReceived = receiver.OnReceive(data);
                   if (isReceived)
                       transmitted++;
                }
            }

            return transmitted;
        }

        public void AddListener(LogicCommand_TransmitterValue listener)
        {
            if (listeners == null) listeners = new List<LogicCommand_TransmitterValue>();
            listeners.Add(listener);
        }

        public void RemoveListener(LogicCommand_TransmitterValue listener)
        {
            if (listeners != null)
                listeners.Remove(listener);
        }

        /// <summary>
        /// Same order and skipping rules as OnTransmit but calls ForceValue, which for a
        /// retransmitter bypasses its change check; nothing is counted.
        /// </summary>
        public virtual void ForceValue(float data)
        {
            if (listeners != null)
            {
                for (var i = 0; i < listeners.Count; i++)
                {
                    var listener = listeners[i];
                    if (listener)
                    {
                        listener.OnReceive(this, data);
                    }
                }
            }

            // also force any local receivers that are referenced from a serialized field (the above are added dynamically)
            if (localReceivers != null)
            {
                for (var i = 0; i < localReceivers.Length; i++)
                {
                    var receiver = localReceivers[i];
                    if (receiver)
                    {
                        receiver.ForceValue( data);
                    }
                }
            }

            // an empty Id field is valid and just means transmitter deals with it self
            if (string.IsNullOrEmpty(id))
                return;
            
            // After notifying list of external listeners, notify any receivers in the scene
            var receivers = SceneCommunicatorManager.Find(id);
            for (int i = 0; i < receivers.Count; i++)
            {
                var receiver = receivers[i];
                if (receiver && receiver!= this)
                {
                   receiver.ForceValue(data);
                }
            }
            
        }
    }
}
