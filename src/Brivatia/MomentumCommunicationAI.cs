/*
 * Plays a looping sequence of timed colour inputs into a MomentumCommunicationCursor and shows
 * each step's colour on its renderer. Each frame the current step's colour is fed with AddColour,
 * or NoInput for None. Once the step's duration elapses, the sequence advances and wraps to the
 * start. During the first pass only, every switch between no input and some colour asks the
 * manager to record a line end at the cursor's position. Enabling registers with the manager;
 * disabling unregisters, restores the default material and re-arms the first-pass recording.
 */
using UnityEngine;

namespace brivatia
{
    public class MomentumCommunicationAI : MonoBehaviour
    {
        [System.Serializable]
        public struct Input
        {
            public MomentumCommunicationCursor.Colour colour;
            public float duration;
        }

        public MomentumCommunicationCursor cursor;
        [SerializeField]
        private MomentumCommunicationManager manager;

        [Header("Visuals")]
        [SerializeField]
        private Renderer myRenderer;
        [Space]
        [SerializeField] private Material defaultMat;
        [SerializeField] private Material yellowMat;
        [SerializeField] private Material orangeMat;
        [SerializeField] private Material redMat;
        [SerializeField] private Material purpleMat;
        [SerializeField] private Material blueMat;
        [SerializeField] private Material greenMat;
        [Space]
        [SerializeField]
        private Renderer angr;

        [Space]
        [SerializeField]
        private Input[] inputSequence;

        private int currentInput;
        private float currentTime;
        private bool previousInput;
        /// <summary>
        /// True until the sequence first wraps to step 0; OnDisable sets it back.
        /// </summary>
        private bool addPointsMode = true;

        // Update is called once per frame
        void Update()
        {
            if (currentTime >= inputSequence[currentInput].duration)
            {
                previousInput = inputSequence[currentInput].colour != MomentumCommunicationCursor.Colour.None;
                currentInput++;
                currentTime = 0;
                if (currentInput >= inputSequence.Length)
                {
                    currentInput = 0;
                }

                myRenderer.sharedMaterial = MaterialFromColour(inputSequence[currentInput].colour);
                if (addPointsMode)
                {
                    // Reads as (new step has a colour) != previousInput, since != chains left to
                    // right: Blue to None records a point, Blue to Red does not.
                    if (inputSequence[currentInput].colour != MomentumCommunicationCursor.Colour.None != previousInput)
                    {
                        manager.AddLineEnd(cursor.GetCurrentPosition());
                    }
                }

                // Cleared after the check above, so the wrap into step 0 can still record the last
                // point of the first pass.
                if (currentInput == 0)
                {
                    addPointsMode = false;
                }

            }

            if (inputSequence[currentInput].colour == MomentumCommunicationCursor.Colour.None)
            {
                cursor.NoInput();
            }
            else
            {
                cursor.AddColour(inputSequence[currentInput].colour);
            }

            // Time is counted after the check at the top, so even a step with duration 0 feeds its
            // colour for one frame.
            currentTime += Time.deltaTime;
        }

        void OnEnable()
        {
            manager.AddAICursor(this);
        }

        void OnDisable()
        {
            manager.RemoveAICursor(this);
            myRenderer.sharedMaterial = defaultMat;
            addPointsMode = true;
        }

        public void DisplayAngr()
        {
            angr.enabled = true;
        }

        public void HideAngr()
        {
            angr.enabled = false;
        }

        private Material MaterialFromColour(MomentumCommunicationCursor.Colour colour)
        {
            switch (colour)
            {
                case MomentumCommunicationCursor.Colour.None:
                    return defaultMat;
                case MomentumCommunicationCursor.Colour.Yellow:
                    return yellowMat;
                case MomentumCommunicationCursor.Colour.Orange:
                    return orangeMat;
                case MomentumCommunicationCursor.Colour.Red:
                    return redMat;
                case MomentumCommunicationCursor.Colour.Purple:
                    return purpleMat;
                case MomentumCommunicationCursor.Colour.Blue:
                    return blueMat;
                case MomentumCommunicationCursor.Colour.Green:
                    return greenMat;
            }
            return defaultMat;
        }
    }
}
