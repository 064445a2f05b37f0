/*
 * Turns a per-frame stream of held powers into letters, three-letter words and timed-out
 * sentences, and reports the results through static events. The owner feeds MonitorUserPowerNew,
 * directly or through AddToSequence, with the power held this frame and the frame time. A letter
 * is recorded when a power is released, or when a long enough purple is switched away from, and
 * further held input is then ignored until nothing is held. Each completed word is matched against
 * the sequences array, and a pause longer than the word gap closes the sentence and raises the
 * valid or invalid event. Runtime state lives in non-serialized fields of this asset, so
 * ClearInternalData is needed to reset it and to load the timing thresholds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class CommunicationSequenceManager : ScriptableObject
    {
        public CommunicationSequence[] sequences;

        /// <summary>
        /// Tracks whether OnPurplePowerHeld has fired without a matching OnPurplePowerReleased, so
        /// each event fires once per transition.
        /// </summary>
        [NonSerialized]
        private bool purplePowerToggled;

        /// <summary>
        /// After the first MonitorUserPowerNew call, this refers to the same list object as
        /// currentSequence, so clearing either one clears both.
        /// </summary>
        [NonSerialized]
        private List<CommunicationSequence.Power> powerSequence = new List<CommunicationSequence.Power>();

        /// <summary>
        /// Words recognised in the current sentence, in the order they were completed.
        /// </summary>
        [NonSerialized]
        private List<CommunicationSequence> sequencesList = new List<CommunicationSequence>();

        /// <summary>
        /// ClearPowerSequence only clears when this is zero or more; it starts at -1, and
        /// ClearInternalData sets it back to -1.
        /// </summary>
        [NonSerialized]
        private int index = -1;

        public delegate void ValidPlayerSequence (List<CommunicationSequence> sequences, bool sentenceComplete);

        /// <summary>
        /// The events are static, so subscribers hear from every manager instance and not just one
        /// asset.
        /// </summary>
        public static event ValidPlayerSequence OnValidPlayerSequence;

        public delegate void InvalidPlayerSequence ();

        public static event InvalidPlayerSequence OnInvalidPlayerSequence;

        public delegate void PlayerWord ();

        public static event PlayerWord OnPlayerWord;

        public delegate void PlayerStartedSequence ();

        public static event PlayerStartedSequence OnPlayerStartedSequence;

        public delegate void PurplePowerHeld ();

        public static event PurplePowerHeld OnPurplePowerHeld;

        public delegate void PurplePowerReleased ();

        public static event PurplePowerReleased OnPurplePowerReleased;

        [NonSerialized]
        private EntityComponentChargePower ownerPower;

        public EntityComponentChargePower OwnerPower
        {
            get => ownerPower;
        }

        /// <summary>
        /// Set when three letters matched no sequence; it makes the sentence time out as invalid
        /// even if valid words were also said.
        /// </summary>
        private bool hasSaidInvalidWord;

        /// <summary>
        /// Raw power from the latest frame, recorded before RedBurst is turned into None.
        /// </summary>
        private CommunicationSequence.Power currentActivePowerHeld;

        private float currentActivePowerHeldProgressFeedback;

        [NonSerialized]
        private CommunicationSequence.Power lastHeldPower;

        [NonSerialized]
        private float lastPowerHeldTimer;

        /// <summary>
        /// Seconds spent with nothing held; compared with maximumPeriodTwixtWords to end a
        /// sentence.
        /// </summary>
        [NonSerialized]
        private float noPowerTimer;

        public const float EMPTYTIME = 1.5f;

        public float NoInputTimer
        {
            get => noPowerTimer;
        }

        /// <summary>
        /// Set when a sentence ends, so the word history is cleared at the start of the next held
        /// input rather than at once, and stays readable in the meantime.
        /// </summary>
        private bool ResetHistoryOnNextInput { get; set; }

        /// <summary>
        /// Letters of the word in progress; the word is checked once it holds WordLength letters.
        /// </summary>
        [NonSerialized]
        private List<CommunicationSequence.Power> currentSequence = new List<CommunicationSequence.Power>();

        /// <summary>
        /// Marks that the current sentence has already been reported, so the timeout branch does
        /// not raise events again on later idle frames.
        /// </summary>
        private bool SentenceIsReady { get; set; }

        /// <summary>
        /// Restores every runtime field to its starting value and copies the timing constants into
        /// the overridable thresholds; until this or OverrideParameters runs, those thresholds are
        /// zero.
        /// </summary>
        public void ClearInternalData()
        {
            //created this function because if it is SO without a menu option for reset then it needs to get reset manually
            powerSequence.Clear();
            sequencesList.Clear();

            hasSaidInvalidWord = false;
            purplePowerToggled = false;
            index = -1;
            ownerPower = null;
            currentActivePowerHeld = CommunicationSequence.Power.None;
            currentActivePowerHeldProgressFeedback = 0.0f;
            lastHeldPower = CommunicationSequence.Power.None;
            lastPowerHeldTimer = 0.0f;
            noPowerTimer = 0.0f;
            currentSequence.Clear();
            ResetHistoryOnNextInput = false;
            SentenceIsReady = false;
            WaitForNoInput = false;
            minimumPowerHoldTimeBlueOrRed = MinimumPowerHoldTimeBlueOrRed;
            minimumPowerHoldTimePurpleOnly = MinimumPowerHoldTimePurpleOnly;
            maximumPeriodTwixtWords = MaximumPeriodTwixtWords;
        }

        private void AddWordToHistory(CommunicationSequence sequence)
        {
            this.sequencesList.Add(sequence);
        }

        /// <summary>
        /// Defaults copied by ClearInternalData; the thresholds actually used are the fields below,
        /// which OverrideParameters can change.
        /// </summary>
        const float MinimumPowerHoldTimeBlueOrRed = 0.1f;
        const float MinimumPowerHoldTimePurpleOnly = 0.2f;
        const float MaximumPeriodTwixtWords = 0.7f; // seconds
        /// <summary>
        /// Number of letters in one word; only sequences of exactly this length can match.
        /// </summary>
        const int WordLength = 3;

        [NonSerialized]
        private float minimumPowerHoldTimeBlueOrRed;

        [NonSerialized]
        private float minimumPowerHoldTimePurpleOnly;

        [NonSerialized]
        private float maximumPeriodTwixtWords;

        private int WordsInCurrentInputSentence()
        {
            return this.sequencesList.Count;
        }

        private void ClearWordHistory()
        {
            this.SentenceIsReady = false;
            this.sequencesList.Clear();
            this.hasSaidInvalidWord = false;
        }

        public void SetOwner(EntityComponentChargePower _ownerPower)
        {
            ownerPower = _ownerPower;
        }

        /// <summary>
        /// Builds two lines for the debug screen: the recognised words of the sentence with an
        /// invalid-word marker, then the letters of the word in progress.
        /// </summary>
        public string GetUserInputDebugTextLines()
        {
            string s = "LastTalk:";
            if (this.sequencesList.Count > 0)
            {
                s += CommunicationSequence.GetAsDebugInfo(this.sequencesList, this.SentenceIsReady);
            }

            if (this.hasSaidInvalidWord)
            {
                s += UnityUtils.AddRichTextColourTag(" [+ Invalid Words]", Color.yellow);
            }

            s += string.Format("\nLiveTalk:{0}", CommunicationSequence.GetAsDebugInfo(this.powerSequence));

            return s;
        }

        public void AddToSequence(CommunicationSequence.Power newPower, float elapsed)
        {
            this.MonitorUserPowerNew(newPower, elapsed);
        }

        /// <summary>
        /// Progress is the held time divided by the threshold for that power, capped at 1, and is
        /// zero on frames where no held power is being timed.
        /// </summary>
        public void GetCurrentPowerProgress(out CommunicationSequence.Power power, out float progress)
        {
            power = this.currentActivePowerHeld;
            progress = this.currentActivePowerHeldProgressFeedback;
        }

        /// <summary>
        /// Gives 1 right after input stops and falls linearly to 0 at the word gap; for example,
        /// 0.35 seconds idle with a 0.7 second gap gives 0.5, and any idle time at or past the gap
        /// gives 0.
        /// </summary>
        public void GetWordSentenceGapInfo(out float sentenceTimeLeftAnim)
        {
            sentenceTimeLeftAnim = 0.0f;
            if (this.noPowerTimer < maximumPeriodTwixtWords)
            {
                sentenceTimeLeftAnim = 1.0f - (this.noPowerTimer / maximumPeriodTwixtWords);
            }
        }

        /// <summary>
        /// True while any letter, recognised word or invalid word belongs to the current sentence.
        /// </summary>
        public bool SentenceStarted()
        {
            return (this.currentSequence.Count > 0) || (this.sequencesList.Count > 0) || this.hasSaidInvalidWord;
        }

        /// <summary>
        /// Replaces the thresholds until the next ClearInternalData, which restores the constants.
        /// </summary>
        public void OverrideParameters(float _minimumPowerHoldTimeBlueOrRed, float _minimumPowerHoldTimePurpleOnly, float _maximumPeriodTwixtWords)
        {
            this.minimumPowerHoldTimeBlueOrRed = _minimumPowerHoldTimeBlueOrRed;
            this.minimumPowerHoldTimePurpleOnly = _minimumPowerHoldTimePurpleOnly;
            this.maximumPeriodTwixtWords = _maximumPeriodTwixtWords;
        }

        /// <summary>
        /// Set after each added letter; while it is true, held input frames are dropped, so one
        /// hold cannot produce two letters.
        /// </summary>
        private bool WaitForNoInput { get; set; }

        /// <summary>
        /// Call this once per frame with the power held now and the time since the last call; the
        /// order of steps matters because timers are compared before they are advanced.
        /// </summary>
        public void MonitorUserPowerNew(CommunicationSequence.Power currentHeldPower, float elapsed)
        {
            //store for debug screen drawing
            currentActivePowerHeld = currentHeldPower;
            currentActivePowerHeldProgressFeedback = 0.0f;

            // RedBurst counts as no input for letters and timers, though currentActivePowerHeld
            // keeps it.
            if (currentHeldPower == CommunicationSequence.Power.RedBurst) { currentHeldPower = CommunicationSequence.Power.None; }
            if (this.WaitForNoInput)
            {
                // Returning here also skips the idle timer reset and the purple held/released
                // checks for this frame.
                if (currentHeldPower != CommunicationSequence.Power.None)
                {
                    //ensure no input before starting the next word
                    return; 
                }
                else
                {
                    this.WaitForNoInput = false;
                }
            }

            CommunicationSequence.Power letterAdded = CommunicationSequence.Power.None;
            if (currentHeldPower != CommunicationSequence.Power.None)
            {
                if (this.ResetHistoryOnNextInput) //reset after word sentence timeout
                {
                    this.ResetHistoryOnNextInput = false;
                    this.ClearWordHistory(); //this resets SentenceIsReady and sequencesList.Clear();
                }

                // Any held input restarts the idle count, so a sentence only ends after an
                // unbroken pause.
                this.noPowerTimer = 0.0f;
                // Time accrues only after the first frame of a hold, because a switch sets the
                // timer to zero without adding elapsed. With 0.05 second frames and a 0.1
                // threshold, the timer reads 0 on the switch frame, then 0.05, then 0.1, so
                // releasing on the fourth frame adds the letter.
                if (currentHeldPower == this.lastHeldPower)
                {
                    this.lastPowerHeldTimer += elapsed;
                    // For example, purple held for 0.1 seconds with a 0.2 threshold gives progress
                    // 0.5.
                    float powerThreshold = (this.lastHeldPower == CommunicationSequence.Power.PurpleCharge) ? this.minimumPowerHoldTimePurpleOnly : this.minimumPowerHoldTimeBlueOrRed;
                    this.currentActivePowerHeldProgressFeedback = Mathf.Min(1.0f, this.lastPowerHeldTimer / powerThreshold);

                }
                else
                {
                    // Switching straight to another power only yields a letter for purple held
                    // past its own threshold; a blue or red switched away from without release is
                    // dropped.
                    letterAdded = CommunicationSequence.Power.None;
                    if (this.lastHeldPower == CommunicationSequence.Power.PurpleCharge && this.lastPowerHeldTimer >= this.minimumPowerHoldTimePurpleOnly)
                    {
                        letterAdded = CommunicationSequence.Power.PurpleCharge;
                    }
                    this.lastHeldPower = currentHeldPower;
                    this.lastPowerHeldTimer = 0.0f;
                }
            }
            else if (this.lastHeldPower != CommunicationSequence.Power.None)
            {
                // On release, any power, purple included, needs only the blue/red threshold.
                if (this.lastPowerHeldTimer >= this.minimumPowerHoldTimeBlueOrRed)
                {
                    letterAdded = this.lastHeldPower;
                }
                this.lastHeldPower = CommunicationSequence.Power.None;
                this.lastPowerHeldTimer = 0.0f;
            }

            if (letterAdded != CommunicationSequence.Power.None)
            {
                // The started event fires on the first letter of each word, not only on the first
                // word of a sentence.
                if (this.currentSequence.Count == 0)
                {
                    OnPlayerStartedSequence?.Invoke();
                }
                this.currentSequence.Add(letterAdded);
                this.WaitForNoInput = true; //ensure no input before starting the next word
            }
            // Makes powerSequence the same list as currentSequence, which is the list
            // CheckPowerSequence reads.
            this.powerSequence = this.currentSequence;

            if (currentHeldPower == CommunicationSequence.Power.None)
            {
                // Compares the idle time gathered on earlier frames; this frame's elapsed is added
                // at the end of the branch.
                if (this.noPowerTimer > maximumPeriodTwixtWords)
                {
                    // Letters left over from an unfinished word make the whole sentence invalid
                    // and are discarded.
                    if (this.currentSequence.Count > 0)
                    {
                        this.currentSequence.Clear();
                        this.ResetHistoryOnNextInput = true;
                        this.SentenceIsReady = true;
                        OnInvalidPlayerSequence?.Invoke();
                        if (HelperEditorSettings.DebugShowCommunications)
                        {
                            DebugManager.ShowTemporaryDebugText("Sentence TIMEOUT with uncompleted word");
                        }
                    }
                    else
                    {
                        int wordCnt = WordsInCurrentInputSentence();
                        // SentenceIsReady stops this branch from reporting the same sentence again
                        // on each further idle frame.
                        if (!this.SentenceIsReady)
                        {
                            if (wordCnt > 0 || hasSaidInvalidWord)
                            {
                                this.ResetHistoryOnNextInput = true;
                                this.SentenceIsReady = true;

                                if (wordCnt > 0 && !hasSaidInvalidWord)
                                {
                                    if (HelperEditorSettings.DebugShowCommunications)
                                    {
                                        string wid = string.Format("x{0} Valid Words", wordCnt);
                                        DebugManager.ShowTemporaryDebugText("Sentence TIMEOUT " + wid);
                                    }
                                    // Passes the manager's own list, which ClearWordHistory
                                    // empties on the next input, so a listener that keeps it needs
                                    // its own copy.
                                    OnValidPlayerSequence?.Invoke(this.sequencesList, true);
                                }
                                else
                                {
                                    if (HelperEditorSettings.DebugShowCommunications)
                                    {
                                        if (hasSaidInvalidWord)
                                        {
                                            DebugManager.ShowTemporaryDebugText("Sentence TIMEOUT with invalid word");
                                        }
                                        else
                                        {
                                            DebugManager.ShowTemporaryDebugText("Sentence TIMEOUT with no words");
                                        }
                                    }
                                    OnInvalidPlayerSequence?.Invoke();
                                }
                            }
                        }
                    }
                }

                // A word is checked on the release frame that adds its third letter; the idle
                // timer was zero while the power was held, so the timeout above cannot fire first.
                if (this.currentSequence.Count == WordLength)
                {
                    CommunicationSequence comSequence = this.CheckPowerSequence();
                    if (comSequence)
                    {
                        this.AddWordToHistory(comSequence);
                        OnPlayerWord?.Invoke();
                        // ClearPowerSequence acts only when index is non-negative; the Clear below
                        // empties the shared list either way.
                        this.ClearPowerSequence();
                    }

                    this.currentSequence.Clear();
                    if (comSequence == null) //wait until currentSequence.Clear otherwise triggered twice for incomplete word sounds then a valid word
                    {
                        this.hasSaidInvalidWord = true;
                        if (HelperEditorSettings.DebugShowCommunications)
                        {
                            DebugManager.ShowTemporaryDebugText("Invalid word");
                        }
                    }
                }

                //do not start counting until no input
                this.noPowerTimer += elapsed;
            }

            // Held fires once when purple starts being held, and Released fires once when any
            // other value, None included, follows it.
            if (currentHeldPower == CommunicationSequence.Power.PurpleCharge && !this.purplePowerToggled)
            {
                OnPurplePowerHeld?.Invoke();
                this.purplePowerToggled = true;
            }
            else if (currentHeldPower != CommunicationSequence.Power.PurpleCharge && this.purplePowerToggled)
            {
                OnPurplePowerReleased?.Invoke();
                this.purplePowerToggled = false;
            }
        }

        /// <summary>
        /// Matches only when the lengths are equal and the powers are equal at every position; for
        /// example, BlueCharge, RedCharge, PurpleCharge matches only a sequence of exactly those
        /// three in that order.
        /// </summary>
        public bool ComparePowerSequence(List<CommunicationSequence.Power> sequence, CommunicationSequence other)
        {
            if (sequence.Count != other.sequence.Length)
            {
                return false;
            }

            for (int i = 0; i < sequence.Count; i++)
            {
                // if we find a mismatch, the sequence is not valid
                if (sequence[i] != other.sequence[i])
                {
                    return false;
                }
            }

            //still here? Then sequence is acceptable we must be fine
            return true;
        }

        /// <summary>
        /// Copies powerSequence without None entries and returns the first entry of sequences that
        /// matches it exactly, or null if none does; null entries are skipped, and array order
        /// decides between identical sequences.
        /// </summary>
        private CommunicationSequence CheckPowerSequence()
        {
            CommunicationSequence availableSequence = null;
            {
                List<CommunicationSequence.Power> playerSequence = new List<CommunicationSequence.Power>();
                for (int z = 0; z < this.powerSequence.Count; ++z)
                {
                    if (this.powerSequence[z] != CommunicationSequence.Power.None)
                    {
                        playerSequence.Add(this.powerSequence[z]);
                    }
                }

                int seqLen = this.sequences.Length;
                for (int i = 0; i < seqLen; ++i)
                {
                    CommunicationSequence comSequence = this.sequences[i];
                    if (comSequence && this.ComparePowerSequence(playerSequence, comSequence))
                    {
                        availableSequence = comSequence;
                        break;
                    }
                }
            }
            return availableSequence;
        }

        /// <summary>
        /// Returns the raw held power from the latest MonitorUserPowerNew call, so RedBurst can be
        /// returned here.
        /// </summary>
        public CommunicationSequence.Power LastPower()
        {
            return this.currentActivePowerHeld;
        }

        public void ClearPowerSequence()
        {
            if (this.index >= 0)
            {
                this.index = -1;
                this.powerSequence.Clear();
            }
        }
    }
}
