using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Listener that sits on a followed transform (a character) but faces the way the view does, so sounds are
    /// heard from the character's place and panned as the camera sees them.
    /// </summary>
    public class ViewRelativeAudioListener : AudioListenerBase
    {
        [Tooltip("The transform the listener stands on.")]
        [SerializeField]
        protected Transform followTransform;

        /// <summary>
        /// Moves to the followed transform and takes the main camera's orientation (the followed transform's when
        /// there is no main camera); stays put when nothing is followed.
        /// </summary>
        protected override void OnUpdate()
        {
            if (!followTransform)
            {
                return;
            }

            Camera view = Camera.main;
            Quaternion orientation = view ? view.transform.rotation : followTransform.rotation;
            transform.SetPositionAndRotation(followTransform.position, orientation);
        }
    }
}
