/*
 * Shared enums for audio emotion states, threshold comparisons and where to add things. Also a
 * serializable folder record holding a name, first and last item IDs and a visibility flag.
 */
using Brivatia;
using System;
using UnityEngine;

namespace brivatia
{
    public enum AudioEmotion
    {
        None,
        Calm,
        Injured,
        Revived,
        Chased,
        Scared,
        NoPowers
    }

    public enum AudioThresholdCompareType
    {
        GreaterThan,
        LessThan,
        Equal
    }

    [Serializable]
    public struct GameplayLogicFolder
    {
        public string name;
        public int firstItemID;
        public int lastItemID;
        public bool visible;
    }

    public enum AddTo
    {
        Self,
        NewChild
    }
}
