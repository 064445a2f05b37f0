using UnityEngine;
namespace brivatia {
    public enum LimbChain {
        LeftArm,
        RightArm,
        LeftLeg,
        RightLeg
    }
    [System.Serializable]
    public struct DummyAnimation {
        public string name;
        public int[] poses;
        public float duration;
        public AnimationCurve animCurve;
    }
}
