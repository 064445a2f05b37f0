/*
 * Base for listener components: OnStart registers the game object as an audio object, Destroy
 * unregisters it and clears the reference, and subclasses supply OnUpdate.
 */
using UnityEngine;

namespace brivatia
{
    public abstract class AudioListener : MonoBehaviour
    {
        [Header("Spatial Sound")]
        [SerializeField]
        private bool _isSpatial;

        public abstract void OnUpdate();

        public bool isSpatial { get => _isSpatial; set => _isSpatial = value; }
        public AudioObject audioObject { get; private set; }

        public virtual void OnStart()
        {
            audioObject = AudioObjectManager.Register(gameObject);
        }

        public virtual void Destroy()
        {
            AudioObjectManager.Unregister(gameObject);
            audioObject = null;
        }
    }
}
