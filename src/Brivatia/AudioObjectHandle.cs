using System;

namespace Brivatia
{
    /// <summary>
    /// Names one game object registered with AudioObjectManager. Ids are never handed out twice, so a handle kept
    /// after its object was unregistered finds nothing rather than another object.
    /// </summary>
    public struct AudioObjectHandle : IEquatable<AudioObjectHandle>
    {
        /// <summary>
        /// The handle of no object (id 0); what a default AudioObjectHandle is.
        /// </summary>
        public static readonly AudioObjectHandle Invalid = new AudioObjectHandle(0);

        private uint _id;

        internal AudioObjectHandle(uint id)
        {
            _id = id;
        }

        internal bool isValid => _id != 0;

        /// <summary>
        /// Turns this copy of the handle into Invalid; the registration itself is not touched.
        /// </summary>
        public void Invalidate()
        {
            _id = 0;
        }

        public bool Equals(AudioObjectHandle other)
        {
            return _id == other._id;
        }

        public override bool Equals(object obj)
        {
            return obj is AudioObjectHandle other && Equals(other);
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public static bool operator ==(AudioObjectHandle a, AudioObjectHandle b)
        {
            return a._id == b._id;
        }

        public static bool operator !=(AudioObjectHandle a, AudioObjectHandle b)
        {
            return a._id != b._id;
        }
    }
}
