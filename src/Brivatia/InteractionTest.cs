/*
 * Chooses one score each frame from a set of interactions and forwards it to a transmitter when it
 * changes. Interactions in use are compared by their transmitter data and the highest or lowest
 * wins. Output can be held back until every interaction is in use, and can be limited to values
 * above the last one sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class InteractionTest : MonoBehaviour
	{
        public enum eStyle
        {
            None,
            RequireAllInteractionsInUse,
        }

        public enum eValueTest
		{
            Highest,
            Lowest,
        }
        
        public eStyle style = eStyle.RequireAllInteractionsInUse;

        [Header("Which interactions value should we use?")]
        public eValueTest valueTest = eValueTest.Lowest;

        [Header("Do we let this send smaller values?")]
        public bool clampAtHighestValueSent = true;

        public List<UnityEngine.Object> interactions;

        public SceneCommunicatorTransmitter transmitter;

        protected List<CharacterItemInteractionBase> cachedInteractions = new List<CharacterItemInteractionBase>();

        /// <summary>
        /// Starts at -1 so that a first score of 0 still passes the clamp below.
        /// </summary>
        float lastValueSent = -1;

        public void Update()
        {
            OnUpdate(Time.deltaTime);
        }

        protected void OnUpdate(float elapsed)
		{
            if (transmitter == null)
            {
                return;
            }

            // The resolved list is rebuilt only when the counts differ, so swapping one entry for
            // another without changing the count keeps the old cache.
            if (cachedInteractions.Count != interactions.Count) 
            {
                cachedInteractions = ReferencingUtils.ResolveListOfItems<CharacterItemInteractionBase>(interactions, false);
            }

            var iInUseCount = 0;
            int outputIndex = -1;
            float outputScore = 0;
            for (int i=0; i<cachedInteractions.Count; i++)
            {
                var interaction = cachedInteractions[i];
                if (interaction.IsInUse)
                {
                    iInUseCount++;

                    var score = interaction.GetTransmitterData();
                    // The first interaction in use is taken without comparison, and the strict
                    // comparisons keep the earlier one on ties; e.g. scores 0.3 and 0.7 with
                    // Lowest give 0.3.
                    bool valueTestResult = outputIndex == -1;
                    if (!valueTestResult)
                    {
                        switch (valueTest)
                        {
                            case eValueTest.Highest:
                            {
                                    valueTestResult = score > outputScore;
                                    break;
                            }
                            case eValueTest.Lowest:
                            {
                                    valueTestResult = score < outputScore;
                                    break;
                            }
                        }
                    }

                    if(valueTestResult)
					{
                        outputScore = score;
                        outputIndex = i;
                    }
                }
            }

            bool allowOutput = true;

			// With this style, a single interaction that is not in use blocks output for the whole
			// frame.
			if (style == eStyle.RequireAllInteractionsInUse && iInUseCount < cachedInteractions.Count)
			{
                //dont do anything if they count is wrong
                allowOutput = false;
            }

            if(allowOutput)
			{
				if (clampAtHighestValueSent)
				{
                    // With the clamp, the sent values only rise: after 0.5 has been sent, 0.4 is
                    // dropped and 0.6 goes out.
                    allowOutput = outputScore > lastValueSent;
                }

				// An unchanged score is not sent again, so the transmitter only hears about
				// changes.
				if(allowOutput && outputScore != lastValueSent)
				{
                    transmitter.OnTransmit(outputScore);
                    lastValueSent = outputScore;
				}
            }
        }
    }
}
