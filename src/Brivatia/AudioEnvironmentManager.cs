/*
 * Keeps the registry of audio environments and runs their per-frame update in four ordered phases:
 * spatial tests against each environment's listener, ranking of the environments that contain
 * their listener, containment jobs run in parallel, then game syncs, contained audio objects and
 * owned events. Environments join and leave through the static Register and Unregister. These also
 * keep a two-way adjacency between environments whose bounds intersect. The single instance is set
 * in Awake and cleared in OnDestroy, and both registration calls do nothing while it is null.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Brivatia;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using Unity.Profiling;

namespace brivatia
{
    public class AudioEnvironmentManager : MonoBehaviour
    {
        /// <summary>
        /// maxEnvironments is the starting capacity of both environment lists and of the job handle
        /// list built in Awake; the lists can still grow past it.
        /// </summary>
        [Header("Config")]
        [SerializeField] private int maxEnvironments = 64;
        public static AudioEnvironmentManager? instance { get; private set; }
        public List<AudioEnvironment>? audioEnvironments { get; private set; }
        public List<AudioEnvironment>? prioritisedPlayerContainingEnvironments { get; private set; }
        static readonly ProfilerMarker s_SpatialTestsPerfMarker = new ProfilerMarker(ProfilerCategory.Audio, "AudioEnvironmentManager.SpatialTests");
        static readonly ProfilerMarker s_PrioritisePerfMarker = new ProfilerMarker(ProfilerCategory.Audio, "AudioEnvironmentManager.Prioritise");
        static readonly ProfilerMarker s_ContainedObjectsPerfMarker = new ProfilerMarker(ProfilerCategory.Audio, "AudioEnvironmentManager.ContainedObjects");
        static readonly ProfilerMarker s_UpdateEnvironmentsPerfMarker = new ProfilerMarker(ProfilerCategory.Audio, "AudioEnvironmentManager.UpdateEnvironments");

        /// <summary>
        /// Orders environments by descending priority, so the highest priority comes first; ties
        /// return 0 and their order is left to the sort.
        /// </summary>
        private class PlayerAudioEnvironmentComparer : IComparer<AudioEnvironment>
        {
            public int Compare(AudioEnvironment x, AudioEnvironment y)
            {
                if (x.priority > y.priority)
                {
                    return -1;
                }
                else if (x.priority < y.priority)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        PlayerAudioEnvironmentComparer comparer = new PlayerAudioEnvironmentComparer();

        /// <summary>
        /// The intersection scan runs before the new environment is added, so it is never compared
        /// with itself. For each existing environment whose bounds intersect the new one, both
        /// record each other as adjacent, and each is handed to the other's own audio object
        /// without a spatial test.
        /// </summary>
        public static void Register(AudioEnvironment audioEnvironment)
        {
            if (instance == null)
            {
                return;
            }

            for (int i = instance.audioEnvironments.Count, i_i = 0; i_i < i; ++i_i)
            {
                var other = instance.audioEnvironments[i_i];
                if (other.bounds.Intersects(audioEnvironment.bounds))
                {
                    audioEnvironment.AddAdjacentEnvironment(other);
                    other.AddAdjacentEnvironment(audioEnvironment);
                    audioEnvironment.ownAudioObject.TryAddEnvironmentWithoutSpatialTest(other);
                    other.ownAudioObject.TryAddEnvironmentWithoutSpatialTest(audioEnvironment);
                }
            }

            instance.audioEnvironments.Add(audioEnvironment);
        }

        /// <summary>
        /// Removes the environment from the registry and from the audio object manager. It then
        /// walks the environment's adjacency list so each neighbour drops its link back. The list
        /// is cleared only after that walk, because the loop reads from it.
        /// </summary>
        public static void Unregister(AudioEnvironment audioEnvironment)
        {
            if (instance == null)
            {
                return;
            }

            instance.audioEnvironments.Remove(audioEnvironment);
            AudioObjectManager.RemoveAudioEnvironment(audioEnvironment);

            for (int i = audioEnvironment.adjacentEnvironmentCount, i_i = 0; i_i < i; ++i_i)
            {
                var other = audioEnvironment.GetAdjacentEnvironment(i_i);
                other.RemoveAdjacentEnvironment(audioEnvironment);
            }
            audioEnvironment.RemoveAllAdjacentEnvironments();
        }

        /// <summary>
        /// Runs the object's own test against every registered environment, in registry order.
        /// </summary>
        public void UpdateEnvironmentsForAudioObject(AudioObject audioObject)
        {
            for (int i = 0; i < audioEnvironments.Count; ++i)
            {
                var environment = audioEnvironments[i];
                audioObject.TestAndUpdateEnvironments(environment);
            }
        }

        public void Awake()
        {
            instance = this;

            audioEnvironments = new List<AudioEnvironment>(maxEnvironments);
            prioritisedPlayerContainingEnvironments = new List<AudioEnvironment>(maxEnvironments);

            // Disposes a list left by an earlier Awake, so the persistent allocation it is about
            // to replace is not leaked.
            if (containedObjectJobHandles.IsCreated)
            {
                containedObjectJobHandles.Dispose();
            }
            // Persistent native memory is not freed by the garbage collector, so OnDestroy must
            // dispose it.
            containedObjectJobHandles = new NativeList<JobHandle>(maxEnvironments, Allocator.Persistent);
        }

        public void OnDestroy()
        {
            if (containedObjectJobHandles.IsCreated)
            {
                containedObjectJobHandles.Dispose();
            }

            audioEnvironments.Clear();
            instance = null;
        }

        NativeList<JobHandle> containedObjectJobHandles;

        public void OnUpdate(AudioEnvironment.UpdateInfo updateInfo)
        {
            prioritisedPlayerContainingEnvironments.Clear();
            {
                for (int i = 0; i < audioEnvironments.Count; ++i)
                {
                    var environment = audioEnvironments[i];

                    // Starts from the shared update info. When the environment names a listener
                    // that can be found, the listener position is replaced with that listener's,
                    // so each environment is tested against its own listener.
                    var environmentUpdateInfo = updateInfo;
                    if (Brivatia.AudioListenerManager.FindListener(environment.listener, out var environmentListener))
                    {
                        environmentUpdateInfo.listenerWorldPosition = environmentListener.transform.position;
                    }

                    environment.UpdateSpatialTests(environmentUpdateInfo);

                    // Only environments that take part in priority and currently contain their
                    // listener are ranked.
                    if (!environment.ignorePriority && environment.isListenerInsideBounds)
                    {
                        prioritisedPlayerContainingEnvironments.Add(environment);
                    }
                }
                // After the sort the list is in descending priority. The loop keeps the top
                // priority and the largest roll-off among environments of that priority.
                // Environments one step lower get 1 minus that roll-off as relevance, lower ones
                // get 0, and the top ones are left unchanged. Example: priorities 5 (roll-off
                // 0.3), 5 (roll-off 0.6), 4 and 2 give a roll-off of 0.6, so the 4 gets 0.4 and
                // the 2 gets 0.
                SortUtils.InsertionSort(prioritisedPlayerContainingEnvironments, comparer);
                // Int32.MinValue lets the first environment pass the >= test and set the top
                // priority.
                int priority = Int32.MinValue;
                float rollOffAmount = 0.0f;
                for (int i = 0; i < prioritisedPlayerContainingEnvironments.Count; ++i)
                {
                    var environment = prioritisedPlayerContainingEnvironments[i];
                    if (environment.priority >= priority)
                    {
                        priority = environment.priority;
                        rollOffAmount = Mathf.Max(environment.listenerRollOffAmount, rollOffAmount);
                    }
                    else if (environment.priority == priority - 1)
                    {
                        environment.relevanceToPlayer = 1.0f - rollOffAmount;
                    }
                    else
                    {
                        environment.relevanceToPlayer = 0.0f;
                    }
                }
            }

            containedObjectJobHandles.Clear();
            {
                for (int i = 0; i < audioEnvironments.Count; ++i)
                {
                    var environment = audioEnvironments[i];
                    // Each environment's containment jobs are scheduled with no dependency, so
                    // environments can run in parallel.
                    containedObjectJobHandles.Add(environment.ScheduleContainmentJobs(default(JobHandle)));
                }
                var combinedHandle = JobHandle.CombineDependencies(containedObjectJobHandles);
                // Flushes the scheduled jobs to the workers. Complete then blocks until every job
                // has finished, so the main-thread phase below reads finished containment results.
                JobHandle.ScheduleBatchedJobs();
                combinedHandle.Complete();
            }

            {
                for (int i = 0; i < audioEnvironments.Count; ++i)
                {
                    var environment = audioEnvironments[i];
                    environment.UpdateGameSyncs();
                    environment.UpdateContainedAudioObjects();
                    environment.UpdateOwnedEvents();
                }
            }
        }
    }
}
