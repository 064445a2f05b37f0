// Stands in for the Wwise Unity integration's inspector types (AK.Wwise.BaseType, BaseGroupType, Event, RTPC, State,
// Switch, AuxBus, Bank, CallbackFlags): each names a Wwise object (a State or Switch also names its group) and
// forwards its calls to the AkSoundEngine stand-in. An object with no name is not valid, as an unassigned reference
// in the integration. The names are serialized fields, set as scene data sets them; an ID is the hash of its name
// (AkSoundEngine.GetIDFromString).
using System;
using UnityEngine;

namespace AK.Wwise
{
    [Serializable]
    public abstract class BaseType
    {
        [SerializeField]
        private string objectName = "";

        public string Name
        {
            get { return IsValid() ? objectName : string.Empty; }
        }

        public uint Id
        {
            get { return IsValid() ? AkSoundEngine.GetIDFromString(objectName) : AkSoundEngine.AK_INVALID_UNIQUE_ID; }
        }

        public virtual bool IsValid()
        {
            return !string.IsNullOrEmpty(objectName);
        }
    }

    [Serializable]
    public abstract class BaseGroupType : BaseType
    {
        [SerializeField]
        private string groupName = "";

        internal uint GroupId
        {
            get { return IsValid() ? AkSoundEngine.GetIDFromString(groupName) : AkSoundEngine.AK_INVALID_UNIQUE_ID; }
        }

        public override bool IsValid()
        {
            return base.IsValid() && !string.IsNullOrEmpty(groupName);
        }
    }

    [Serializable]
    public class CallbackFlags
    {
        /// <summary>The AkCallbackType bits the poster wants callbacks for.</summary>
        public uint value;
    }

    [Serializable]
    public class Event : BaseType
    {
        /// <summary>Posts the event on the game object; returns its playing ID, AK_INVALID_PLAYING_ID (0) if the event is not valid.</summary>
        public uint Post(GameObject gameObject)
        {
            if (!IsValid())
            {
                return AkSoundEngine.AK_INVALID_PLAYING_ID;
            }
            return AkSoundEngine.Post(Id, Name, gameObject, 0u, null, null);
        }

        public uint Post(GameObject gameObject, CallbackFlags flags, AkCallbackManager.EventCallback callback, object cookie = null)
        {
            if (!IsValid())
            {
                return AkSoundEngine.AK_INVALID_PLAYING_ID;
            }
            return AkSoundEngine.Post(Id, Name, gameObject, flags != null ? flags.value : 0u, callback, cookie);
        }

        /// <summary>Stops every playing instance of this event on the game object.</summary>
        public void Stop(GameObject gameObject, int transitionDuration = 0, AkCurveInterpolation curveInterpolation = AkCurveInterpolation.AkCurveInterpolation_Linear)
        {
            if (IsValid())
            {
                AkSoundEngine.StopEvent(Id, gameObject);
            }
        }
    }

    [Serializable]
    public class RTPC : BaseType
    {
        public void SetValue(GameObject gameObject, float value)
        {
            if (IsValid())
            {
                AkSoundEngine.SetRTPCValue(Id, value, gameObject);
            }
        }

        public void SetGlobalValue(float value)
        {
            if (IsValid())
            {
                AkSoundEngine.SetRTPCValue(Id, value);
            }
        }
    }

    [Serializable]
    public class State : BaseGroupType
    {
        public void SetValue()
        {
            if (IsValid())
            {
                AkSoundEngine.SetState(GroupId, Id);
            }
        }
    }

    [Serializable]
    public class Switch : BaseGroupType
    {
        public void SetValue(GameObject gameObject)
        {
            if (IsValid())
            {
                AkSoundEngine.SetSwitch(GroupId, Id, gameObject);
            }
        }
    }

    [Serializable]
    public class AuxBus : BaseType
    {
    }

    [Serializable]
    public class Bank : BaseType
    {
    }
}
