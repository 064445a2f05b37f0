/*
 * Holds one user's display name, profile image, input devices and gamepad ids. The base class
 * supplies placeholder name and image values for subclasses to replace. SetUpUserQuick fills the
 * name and image on request, and the getters hand out the stored objects themselves, so changes by
 * callers are seen here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
namespace brivatia
{
    public class PlatformUser : MonoBehaviour
    {
        //fit in platformUser for all platforms
        protected List<InputDevice> _inputDevices = new List<InputDevice>();
        /// <summary>
        /// Starts empty, and nothing in this class fills it.
        /// </summary>
        protected List<ulong> _gamepadIds = new List<ulong>();
        protected string _username;
        protected Texture2D _profileImage;
        protected UnityEvent<InputDevice> _onInputIdsChanged = new UnityEvent<InputDevice>();
        public string GetUsername()
        {
            return _username;
        }
        public List<InputDevice> GetInputDevices()
        {
            return _inputDevices;
        }
        public List<ulong> GetGamepadID()
        {
            return _gamepadIds;
        }
        public UnityEvent<InputDevice> OnInputIdsChanged()
        {
            return _onInputIdsChanged;
        }
        public Texture2D GetProfilePicture()
        {
            return _profileImage;
        }
        /// <summary>
        /// Each flag works independently. A false flag leaves that value as it was, which is null
        /// before any setup.
        /// </summary>
        public void SetUpUserQuick(bool username, bool profilePic)
        {
            if(username)
                SetUpUsername();
            if(profilePic)
                SetUpProfileImage();
        }
        protected virtual void SetUpUsername()
        {
            _username = "Default";
        }
        protected virtual void SetUpProfileImage()
        {
            _profileImage = Texture2D.blackTexture;
        }
        /// <summary>
        /// Empty in this class. PlatformUserManager.FreeUser calls it before dropping its
        /// reference.
        /// </summary>
        public virtual void DestroyUser()
        {

        }
    }
}
