using System;

namespace Brivatia
{
    /// <summary>
    /// One playing of a sound asset, as SoundManager.PlaySound returns it.
    /// </summary>
    public interface ISoundInstance
    {
        /// <summary>
        /// True once the sound engine has reported the end of the sound.
        /// </summary>
        bool isFinished { get; }

        /// <summary>
        /// Raised once, when the sound engine reports the end of the sound.
        /// </summary>
        event Action<ISoundInstance> finished;

        /// <summary>
        /// Asks the sound to stop; it is finished when the sound engine reports its end.
        /// </summary>
        void Stop();
    }
}
