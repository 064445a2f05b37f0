/*
 * Keeps a fixed pool of AudioObject slots created in Awake. Slots are bound to handles when the
 * lower-level Brivatia.AudioObjectManager raises its registered event and released when their
 * reference count reaches zero. The static Register and Unregister calls go through that lower
 * manager and rely on its events to update the pool. OnUpdate runs each in-use slot's frame in
 * order.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace brivatia
{
    /// <summary>
    /// Holds a fixed pool of AudioObjects that mirrors the handles registered with the lower-level
    /// Brivatia manager through its events.
    /// </summary>
    public class AudioObjectManager :MonoBehaviour
    {
        [Header("Config")]
        [SerializeField] private int objectPoolSize = 256;

        /// <summary>
        /// Holds only slots with a live reference, keyed by their handle.
        /// </summary>
        private Dictionary<Brivatia.AudioObjectHandle, AudioObject> handlesToAudioObjects;
        
        public static AudioObjectManager instance
        {
            get;
            private set;
        }

        //Return false if no AudioObject found, setting audioObject to null
        public static bool TryGetAudioObject(Brivatia.AudioObjectHandle audioObjectHandle, out AudioObject audioObject)
        {
            // Requires Awake to have run, since it reads the instance directly.
            return instance.handlesToAudioObjects.TryGetValue(audioObjectHandle, out audioObject);
        }

        public AudioObject[] audioObjects
        {
            get;
            private set;
        }

        public int objectsInUse
        {
            get;
            private set;
        }

        /// <summary>
        /// Registers with the lower manager, then returns the slot bound to that handle. The result
        /// is null with no instance, a null GameObject, or when no slot holds the handle, such as a
        /// full pool.
        /// </summary>
        public static AudioObject Register(GameObject gameObj)
        {
            if (!instance || gameObj == null)
            {
                return null;
            }

            Brivatia.AudioObjectHandle handleId = Brivatia.AudioObjectManager.Register(gameObj);

            for (int i = 0; i < instance.audioObjects.Length; i++)
            {
                AudioObject audioObject = instance.audioObjects[i];

                if (audioObject.handleId == handleId)
                {
                    return audioObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Goes through every slot, free or not, so no slot keeps a link to the environment.
        /// </summary>
        public static void RemoveAudioEnvironment(AudioEnvironment audioEnvironment)
        {
            if (!instance)
            {
                return;
            }

            for(int i = 0; i < instance.audioObjects.Length; i++)
            {
                AudioObject audioObject = instance.audioObjects[i];
                audioObject.RemoveEnvironment(audioEnvironment);
            }

        }

        /// <summary>
        /// Finds the first slot on this GameObject and unregisters its handle. The slot's reference
        /// is dropped in OnAudioObjectUnregistered when the lower manager raises its event.
        /// </summary>
        public static void Unregister(GameObject gameObj)
        {
            if (!instance)
            {
                return;
            }

            for (int i = 0; i < instance.audioObjects.Length; i++)
            {
                AudioObject audioObject = instance.audioObjects[i];

                if (audioObject.gameObject == gameObj)
                {
                    Brivatia.AudioObjectHandle handleId = audioObject.handleId;
                    Brivatia.AudioObjectManager.Unregister(ref handleId);
                    return;
                }
            }
        }
        /// <summary>
        /// Same as the GameObject overload, but matches slots by handle.
        /// </summary>
        public static void Unregister(AudioObject audioObject )
        {
            if (!instance)
            {
                return;
            }

            if (audioObject == null)
            {
                return;
            }

            for (int i = 0; i < instance.audioObjects.Length; i++)
            {
                var checkObject = instance.audioObjects[i];

                if (checkObject.handleId == audioObject.handleId)
                {
                    Brivatia.AudioObjectHandle handleId = checkObject.handleId;
                    Brivatia.AudioObjectManager.Unregister(ref handleId);
                    return;
                }
            }
        }

        /// <summary>
        /// A single scan looks for a slot already holding this handle while noting the first free
        /// one. A match gets another reference; otherwise the free slot is bound (its count starts
        /// at 1 in SetFromAudioObjectHandle) and indexed. With no free slot the handle stays
        /// untracked.
        /// </summary>
        private void OnAudioObjectRegistered(Brivatia.AudioObjectHandle audioObjectHandle)
        {
            AudioObject freeObject = null;


            for (int i = 0; i < audioObjects.Length; i++)
            {
                AudioObject audioObject = audioObjects[i];

                if (freeObject == null && !audioObject.isInUse)
                {
                    freeObject = audioObject;
                }

                if (audioObject.handleId == audioObjectHandle)
                {
                    audioObject.AddRef();
                    return;
                }
            }


            if (freeObject != null)
            {
                freeObject.SetFromAudioObjectHandle(audioObjectHandle);
                handlesToAudioObjects.Add(audioObjectHandle, freeObject);
            }
        }

        private void OnAudioObjectUnregistered(Brivatia.AudioObjectHandle audioObjectHandle)
        {
            AudioObject audioObject;
            if (handlesToAudioObjects.TryGetValue(audioObjectHandle, out audioObject))
            {
                // The handle is checked again, so only the slot currently bound to it loses a
                // reference.
                if (audioObject.handleId == audioObjectHandle)
                {
                    audioObject.RemoveRef();
                    if (audioObject.refCount == 0)
                    {
                        // remove from dictionary if no more refCount
                        handlesToAudioObjects.Remove(audioObjectHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Handles registered before this manager existed are bound first, then the events are
        /// subscribed to so later handles keep the pool in step.
        /// </summary>
        public void Awake()
        {
            instance = this;

            audioObjects = new AudioObject[objectPoolSize];

            for (int i = 0; i < objectPoolSize; i++)
            {
                audioObjects[i] = new AudioObject();
            }

            handlesToAudioObjects = new Dictionary<Brivatia.AudioObjectHandle, AudioObject>(objectPoolSize);

            Brivatia.AudioObjectManager.ForEachRegisteredAudioObject(audioObjectHandle =>
            {
                OnAudioObjectRegistered(audioObjectHandle);
            });

            // Register for events when new objects are registered with AudioObjectManager - this keeps our
            // objects in sync with the list of registered AudioObjects
            Brivatia.AudioObjectManager.audioObjectRegistered += OnAudioObjectRegistered;
            Brivatia.AudioObjectManager.audioObjectUnregistered += OnAudioObjectUnregistered;
        }

        /// <summary>
        /// Unsubscribes so a destroyed manager gets no more events, and clears instance so the
        /// static members stop early.
        /// </summary>
        public void OnDestroy() 
        {
            Brivatia.AudioObjectManager.audioObjectUnregistered -= OnAudioObjectUnregistered;
            Brivatia.AudioObjectManager.audioObjectRegistered -= OnAudioObjectRegistered;
            instance = null;
        }

        public void RefreshAllAudioObjects()
        {
            //need to refresh all objects because we really are refreshing all environments too.
            for (int i = 0; i < audioObjects.Length; ++i)
            {
                AudioObject thisAudioObject = audioObjects[i];

                if (thisAudioObject.isInUse && thisAudioObject.canBeContainedByEnvironments)
                {
                    AudioEnvironmentManager.instance.UpdateEnvironmentsForAudioObject(thisAudioObject);
                    // The request makes UpdateAuxSends rebuild even when nothing moved or changed.
                    thisAudioObject.RequestAuxSendUpdate();
                    thisAudioObject.UpdateAuxSends();
                }
            }
        }

        /// <summary>
        /// For each in-use slot, runs transform and room sync, then the environment and send
        /// updates, then the RTPC commit and flag reset, and counts in-use slots.
        /// </summary>
        public void OnUpdate()
        {
            objectsInUse = 0;
            foreach (AudioObject audioObject in audioObjects)
            {
                if (audioObject.isInUse)
                {
                    audioObject.Update();

                    // An environment update is always followed by an aux-send rebuild, since it
                    // may have changed the environment list.
                    if (audioObject.environmentsNeedUpdate &&
                        audioObject.canBeContainedByEnvironments)
                    {
                        AudioEnvironmentManager.instance.UpdateEnvironmentsForAudioObject(audioObject);
                        audioObject.UpdateAuxSends();

                    }
                    else if (audioObject.auxSendsNeedUpdate)
                    {
                        audioObject.UpdateAuxSends();
                    }

                    audioObject.CommitRtpcValues();

                    // Cleared after the steps that read these flags, so they only last for one
                    // frame.
                    audioObject.ResetFlags();

                    objectsInUse++;
                }
            }
        }
    }
}
