/*
 * Inspector-serializable record of a name, integer pose list, duration and AnimationCurve.
 */
using UnityEngine;
namespace brivatia {
    [System.Serializable]
    public struct DummyAnimation {
        public string name;
        public int[] poses;
        public float duration;
        public AnimationCurve animCurve;
    }
}
