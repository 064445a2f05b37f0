/*
 * Fills each assigned CommunicationSequence with a random run of powers when the component starts,
 * and empties the runs again when it is destroyed. Start calls Generate for each entry and calls
 * it again while AlreadyExists finds another entry with an identical run. Generate walks a small
 * transition table, where the power picked at each position limits which powers may follow it.
 * Includes is a separate helper that tests whether one power array contains another as a
 * contiguous run.
 */
using System.Linq;
using UnityEngine;

namespace brivatia
{
    public class CommunicationSequenceGenerator : MonoBehaviour
    {
        [Space]
        public CommunicationSequence[] sequences;

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so with 4 and 10 the generated
        /// length is 4 to 9.
        /// </summary>
        public int smallestSequence = 4;
        public int longestSequence = 10;

        /// <summary>
        /// Entries are generated in array order, so each new run is compared against the runs
        /// already produced and against whatever later entries currently hold.
        /// </summary>
        void Start()
        {
            //Loop through each sequence and generate power sequences for each sequence in a list
            for (int i = 0; i < sequences.Length; i++)
            {
                //If an already exists, regenerate the sequence
                do
                {
                    Generate(sequences[i]);
                } while (AlreadyExists(i));
            }
        }

        void Generate(CommunicationSequence sequence)
        {
            //Get a random length from the min and max for the sequence
            int sequenceLength = Random.Range(smallestSequence, longestSequence);

            //Init the array
            sequence.sequence = new CommunicationSequence.Power[sequenceLength];

            //Generate random sequences
            int largestIndex = System.Enum.GetValues(typeof(CommunicationSequence.Power)).Length;
            // Starting from None makes the first element follow the None rule: anything except
            // None, PurpleCharge or RedBurst.
            CommunicationSequence.Power lastSelection = CommunicationSequence.Power.None;
            for (int i = 0; i < sequenceLength; i++)
            {
                switch (lastSelection)
                {
                    case CommunicationSequence.Power.None:
                        do
                        {
                            // The pick is an integer in the range 0 to the number of enum values,
                            // exclusive, cast to Power.
                            lastSelection = (CommunicationSequence.Power)Random.Range(0, largestIndex);
                        } while (lastSelection == CommunicationSequence.Power.None || lastSelection == CommunicationSequence.Power.PurpleCharge || lastSelection == CommunicationSequence.Power.RedBurst);
                        break;
                    // After BlueCharge, only None or a power outside the four excluded kinds may
                    // follow, and None is refused in the last slot so the run cannot end on None.
                    case CommunicationSequence.Power.BlueCharge:
                        while (true)
                        {
                            lastSelection = (CommunicationSequence.Power)Random.Range(0, largestIndex);
                            if (lastSelection == CommunicationSequence.Power.RedCharge || lastSelection == CommunicationSequence.Power.RedBurst || lastSelection == CommunicationSequence.Power.BlueCharge || lastSelection == CommunicationSequence.Power.PurpleCharge) { continue; }
                            if (lastSelection == CommunicationSequence.Power.None && i == sequenceLength - 1) { continue; }
                            break;
                        }
                        break;
                    // After RedCharge, the next element must be PurpleCharge or a power not
                    // excluded here; PurpleCharge is refused in the last slot, and None is never
                    // allowed.
                    case CommunicationSequence.Power.RedCharge:
                        while (true)
                        {
                            lastSelection = (CommunicationSequence.Power)Random.Range(0, largestIndex);
                            if (lastSelection == CommunicationSequence.Power.RedCharge || lastSelection == CommunicationSequence.Power.BlueCharge || lastSelection == CommunicationSequence.Power.RedBurst) { continue; }
                            if (lastSelection == CommunicationSequence.Power.PurpleCharge && i == sequenceLength - 1) { continue; }
                            if (lastSelection == CommunicationSequence.Power.None) { continue; }
                                break;
                        }
                        break;
                    case CommunicationSequence.Power.RedBurst:
                        lastSelection = CommunicationSequence.Power.None;
                        break;
                    case CommunicationSequence.Power.PurpleCharge:
                        do
                        {
                            lastSelection = (CommunicationSequence.Power)Random.Range(0, largestIndex);
                        } while (lastSelection == CommunicationSequence.Power.None || lastSelection == CommunicationSequence.Power.PurpleCharge || lastSelection == CommunicationSequence.Power.RedBurst);
                        break;
                    // Any other power leaves lastSelection unchanged, so once such a power is
                    // picked it repeats in every remaining slot.
                    default:
                        break;
                }
                sequence.sequence[i] = lastSelection;
            }
        }

        /// <summary>
        /// Returns true when the run at id equals the run of any other entry element by element;
        /// Start uses this to force a redraw.
        /// </summary>
        bool AlreadyExists(int id)
        {
            CommunicationSequence get = sequences[id];
            for(int i = 0; i < sequences.Length; i++)
            {
                //Don't check own sequence
                if (i == id) { continue; }

                //Check if is a copy
                if (Enumerable.SequenceEqual(get.sequence, sequences[i].sequence)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Tests whether otherData appears as a contiguous run inside data by comparing it with
        /// every window of the same length. For example, data of length 5 and otherData of length 2
        /// gives windows starting at 0 to 3. An empty otherData matches, and an otherData longer
        /// than data returns false at once.
        /// </summary>
        public bool Includes(CommunicationSequence.Power[] data, CommunicationSequence.Power[] otherData)
        {
            int count = data.Count();
            int otherDataLength = otherData.Count();

            if (count < otherDataLength)
                return false;

            return Enumerable.Range(0, count - otherDataLength + 1)
                .Any(skip => Enumerable.SequenceEqual(data.Skip(skip).Take(otherDataLength), otherData));
        }
        /// <summary>
        /// Leaves every entry with an empty array, so other holders of these CommunicationSequence
        /// objects see no run after this component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var item in sequences)
            {
                item.sequence = new CommunicationSequence.Power[0];
            }
        }
    }
}
