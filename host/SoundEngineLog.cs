// The sound engine's console echo: each event the sound-engine stand-in (stubs/Wwise) received since the last frame,
// as "[sound] ...", beside the game's log lines (GameLogWindow).
using System;
using System.Collections.Generic;

namespace Host
{
    public static class SoundEngineLog
    {
        /// <summary>The playing ID of the last post shown (the stand-in hands them out in order).</summary>
        static uint s_LastShown;

        public static void Drain(Action<string> show)
        {
            IReadOnlyList<AkSoundEngine.PostedEvent> posted = AkSoundEngine.PostedEvents;
            for (int i = 0; i < posted.Count; i++)
            {
                if (posted[i].PlayingId > s_LastShown)
                {
                    s_LastShown = posted[i].PlayingId;
                    if (show != null)
                    {
                        show("[sound] " + posted[i]);
                    }
                }
            }
        }
    }
}
