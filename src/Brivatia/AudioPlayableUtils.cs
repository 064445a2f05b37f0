/*
 * Shared helpers for the audio track mixers. One keeps a mixer's audio object registration in step
 * with the play state; the other tests whether two clips drive the same valid RTPC.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace brivatia
{
    public static class AudioPlayableUtils
    {
        public static void EnsureAudioObject( PlayState effectivePlayState, GameObject boundGameObject, ref AudioObject audioObject )
        {
            if ( Application.isPlaying )
            {
                // Registers only when no object is held; other play states leave the reference as
                // it is.
                if ( effectivePlayState == PlayState.Playing && audioObject == null && boundGameObject != null )
                {
                    audioObject = AudioObjectManager.Register( boundGameObject );
                }
                else if ( effectivePlayState == PlayState.Paused && audioObject != null )
                {
                    AudioObjectManager.Unregister( audioObject );
                    audioObject = null;
                }
            }
        }

        public static bool AreRTPCsValidAndEqual( AK.Wwise.RTPC first, AK.Wwise.RTPC second, out uint id )
        {
            // id stays 0 unless both RTPCs are non-null, valid and share an Id.
            id = 0;
            if ( first != null )
            {
                if ( second != null )
                {
                    if ( first.IsValid() && second.IsValid() && first.Id == second.Id )
                    {
                        id = first.Id;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
