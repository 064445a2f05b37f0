/*
 * Base for platform achievement backends. It keeps the stats and achievements of an AchievementSet
 * current locally and forwards each change to virtual hooks that platform subclasses override.
 * Initialise must run first, because every other method reads the set. While _requireQueue is true
 * and _initialised is false, changed items are queued without duplicates and sent by UpdateQueues
 * once _initialised becomes true. In every other state, changes go straight to the hooks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class PlatformAchievementManager : MonoBehaviour
    {
        /// <summary>
        /// These three flags are never assigned in this class and default to false, so the base
        /// sends every change directly and ignores progress.
        /// </summary>
        protected bool _initialised;
        protected bool _requireQueue;
        protected bool _supportAchievementProgress;
        protected AchievementSet _achievementSet;

        /// <summary>
        /// The queues hold references, not values, so a flush sends each item's latest state.
        /// </summary>
        List<Stat> _statUpdateQueue = new List<Stat>();
        /// <summary>
        /// One queue serves both unlocks and progress; UpdateQueues decides at flush time which to
        /// send, based on Unlocked().
        /// </summary>
        List<Achievement> _achievementUpdateQueue = new List<Achievement>();
        /// <summary>
        /// The test stat is not in the set, so updating it triggers no achievement checks.
        /// </summary>
        Stat _testStat;
        public void Initialise(AchievementSet achievementSet)
        {
            _achievementSet = achievementSet;
            // Stats are reset first, and linking must come before SetUpAchievements, which
            // subscribes only to conditions whose GetStat is already set.
            _achievementSet.SetUpStats();
            _achievementSet.LinkAchievementsToStats();
            _achievementSet.SetUpAchievements();

            // A new Stat is never passed to InitialiseStat, so its value starts at 0.
            _testStat = new Stat();
            _testStat._statType = Stat.StatType.eMax;
            
            // The subclass hook runs last, after the set is fully wired.
            InitialiseInternal();
        }
        
        public void UpdateStat(string statName, float updateValue)
        {
            bool stateUpdated = false;
            
            // Only the first stat with a matching name is updated; an unknown name does nothing.
            for (int i = 0; i < _achievementSet._stats.Count && !stateUpdated; i++)
            {
                if (statName == _achievementSet._stats[i]._name)
                {
                    // Update stat NOW
                    _achievementSet._stats[i].UpdateStat(updateValue);

                    if (_initialised || !_requireQueue)
                    {
                        // Send across network NOW
                        UpdateStatInternal(_achievementSet._stats[i]);
                        stateUpdated = true;
                    }
                    else
                    {
                        // Check if its already updated
                        for (int j = 0; j < _statUpdateQueue.Count && !stateUpdated; j++)
                        {
                            stateUpdated = _achievementSet._stats[i] == _statUpdateQueue[j];
                        }

                        // if not add to list for later update
                        if (!stateUpdated)
                        {
                            _statUpdateQueue.Add(_achievementSet._stats[i]);
                            stateUpdated = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each call raises the test stat by 1 and sends it immediately, bypassing the queue: the
        /// first call sends 1, the second sends 2. Five seconds later it asks the subclass to read
        /// the stat back.
        /// </summary>
        public void TestStat(string testID, string testName)
        {
            _testStat._id = testID;
            _testStat._name = testName;
            _testStat._value += 1.0f;
            UpdateStatInternal(_testStat);

            StartCoroutine(TestStatResultCheck(_testStat, 5.0f));
        }

        protected virtual void InitialiseInternal()
        {
        }

        /// <summary>
        /// The local state is set before sending, so Unlocked() is already true while the unlock
        /// waits in the queue.
        /// </summary>
        public void UnlockAchievement(string achievementID)
        {
            bool achievementUnlocked = false;

            for (int i = 0; i < _achievementSet._achievements.Count && !achievementUnlocked; i++)
            {
                if (achievementID == _achievementSet._achievements[i]._id)
                {
                    // Unlock achievement NOW for local timely updates
                    _achievementSet._achievements[i].SetAchievementState(true);

                    if (_initialised || !_requireQueue)
                    {
                        // Send across network now
                        UpdateAchievementInternal(_achievementSet._achievements[i]);
                        achievementUnlocked = true;
                    }
                    else
                    {
                        // Check if its already been updated
                        for (int j = 0; j < _achievementUpdateQueue.Count && !achievementUnlocked; j++)
                        {
                            achievementUnlocked = _achievementSet._achievements[i] == _achievementUpdateQueue[j];
                        }

                        // if not add to list for later update
                        if (!achievementUnlocked)
                        {
                            _achievementUpdateQueue.Add(_achievementSet._achievements[i]);
                            achievementUnlocked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless progress is supported; CheckAchievement calls this on every
        /// evaluation that does not unlock.
        /// </summary>
        public void UpdateAchievementProgress(string achievementID, float progress)
        {
            if(_supportAchievementProgress)
            {
                bool achievementProgressed = false;

                for (int i = 0; i < _achievementSet._achievements.Count && !achievementProgressed; i++)
                {
                    if (achievementID == _achievementSet._achievements[i]._id)
                    {
                        // SetProgress returns false for progress that is not higher; nothing is
                        // sent, and the loop ends.
                        if (_achievementSet._achievements[i].SetProgress(progress))
                        {
                            // if progress has changed
                            if (_initialised || !_requireQueue)
                            {
                                // Send across network now
                                UpdateAchievementProgressInternal(_achievementSet._achievements[i], progress);
                                achievementProgressed = true;
                            }
                            else
                            {
                                // Check if its already been updated
                                for (int j = 0; j < _achievementUpdateQueue.Count && !achievementProgressed; j++)
                                {
                                    // An achievement already queued, for example by an unlock, is
                                    // not added again; the flush sends whichever state it has by
                                    // then.
                                    achievementProgressed = _achievementSet._achievements[i] == _achievementUpdateQueue[j];
                                }

                                // if not add to list for later update
                                if (!achievementProgressed)
                                {
                                    _achievementUpdateQueue.Add(_achievementSet._achievements[i]);
                                    achievementProgressed = true;
                                }
                            }
                        }
                        else
                        {
                            // no progress change so can mark this as one to update
                            achievementProgressed = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flushes achievements first, then stats, and returns true if anything was sent. Before
        /// initialisation it does nothing and keeps both queues.
        /// </summary>
        protected bool UpdateQueues()
        {
            bool retVal = false;

            if (_initialised)
            {
                for (int i = 0; i < _achievementUpdateQueue.Count; i++)
                {
                    if (_supportAchievementProgress)
                    {
                        // An unlocked achievement sends its unlock rather than its progress;
                        // otherwise its stored progress is sent.
                        if (_achievementUpdateQueue[i].Unlocked())
                        {
                            UpdateAchievementInternal(_achievementUpdateQueue[i]);
                        }
                        else
                        {
                            UpdateAchievementProgressInternal(_achievementUpdateQueue[i], _achievementUpdateQueue[i].GetProgress());
                        }
                    }
                    else
                    {
                        UpdateAchievementInternal(_achievementUpdateQueue[i]);
                    }
                    retVal = true;
                }
                _achievementUpdateQueue.Clear();

                for (int i = 0; i < _statUpdateQueue.Count; i++)
                {
                    UpdateStatInternal(_statUpdateQueue[i]);
                    retVal = true;
                }
                _statUpdateQueue.Clear();
            }

            return retVal;
        }

        IEnumerator TestStatResultCheck(Stat stat, float timeToWait)
        {
            yield return new WaitForSeconds(timeToWait);

            UpdateStatFromNetwork(stat);
        }
        /// <summary>
        /// These hooks are empty here, so without an overriding subclass changes only update local
        /// state.
        /// </summary>
        protected virtual void UpdateStatInternal(Stat stat)
        {

        }

        protected virtual void UpdateStatFromNetwork(Stat stat)
        {

        }

        protected virtual void UpdateAchievementInternal(Achievement achievement)
        {

        }

        protected virtual void UpdateAchievementProgressInternal(Achievement achievement, float progress)
        {

        }
    }
}
