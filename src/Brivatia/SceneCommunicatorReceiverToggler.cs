/*
 * Turns input entering the active range into a stepped sequence of outputs. Each time incoming
 * data moves from outside activeInputRange to inside it, the next entry of dataWeSend is
 * transmitted under transmitId. After the last entry the sequence wraps to the start, or the
 * component disables itself when repeats is off.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneCommunicatorReceiverToggler : SceneCommunicatorReceiver
    {
        [Header("What input (range) we treat as active")]
        public Vector2 activeInputRange = new Vector2(1, 1);

        [Header("When we receive valid input we cycle through our data array, sending out next value each time")]
        public float[] dataWeSend = new float[] {1, 0};

        [Header("We send to")]
        public string transmitId;

        /// <summary>
        /// Starts at -1 so the first increment in OnNewInput selects index 0.
        /// </summary>
        private int counter = -1;

        private bool latch;

        [Header("Do we start again once all data has been sent")]
        public bool repeats = true;

        private bool IsInputActive( float data ) { return data >= activeInputRange.x && data <= activeInputRange.y;}
        public override bool OnReceive(float data)
        {
            bool received = false; 
            if (enabled && latch == false && IsInputActive( data ))
            {
                OnNewInput();

                received = true;
                
            }

            // Updated on every call, even while disabled or when the input was not accepted. A
            // value held inside the range therefore triggers only once, until a value outside the
            // range resets the latch.
            latch = IsInputActive( data );
            
            return received;
        }

        void OnNewInput()
        {
            if (dataWeSend.Length == 0) // should never be due to editor stuff
                return;

            counter++;
            // With {1, 0} the first edges send 1, then 0, then 1 again. When repeats is off, the
            // third edge resets counter to 0 and disables the component instead of sending.
            if (counter >= dataWeSend.Length)
            {
                counter = 0;
                if (repeats == false)  

                {
                    enabled = false; // we will disable ourselves.  I did this mostly for crane input script since the single shot 360 rotate code prefers just a single input
                    return;
                }
                
            }
           
            SceneCommunicatorManager.Transmit(transmitId, dataWeSend[counter], gameObject );
                
        }
    }
}
