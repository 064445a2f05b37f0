/*
 * Serialized per-clip RTPC setting that AudioParameterPlayableBehaviourMixer reads; it has no
 * playback logic of its own.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace brivatia
{
    [Serializable]
    public class AudioParameterPlayableBehaviour : PlayableBehaviour
    {
        public AK.Wwise.RTPC rtpc;
        public float value;
        public bool isGlobal;
    }
}
