using RootMotion.FinalIK;
using UnityEngine;

namespace brivatia {
    // to be attached to AIM IK GameObject
    // for layered rigs or other rigs that we need to be aimed at the same point
    public class AimIKPlus : AimIK {
        // used for layered rigs - alows single aim ik 
        public bool updateCopy = false;
        public Transform copyFrom;
        public Transform copyTo;

        public IK[] components;

        bool updateFrame = false;

        void Start() {
            foreach (IK comp in components) {
                comp.enabled = false;
            }
        }

        private void FixedUpdate() {
            // alow one update to occur
            updateFrame = true;
        }

        void LateUpdate() {
            // do all the aim ik processing
            // as seems to have the desired effect for the copies that needed to happen
            // as driving the target directly, also seemed to result in judder

            if (updateFrame) {
                updateFrame = false;

                DoUpdate();
            }
        }

        void DoUpdate() { 
            foreach (IK comp in components) {
                comp.GetIKSolver().Update();
            }

            // for layered rigs
            if (updateCopy) {
                // Copied after the solves so the copy gets this frame's solved pose.
                copyTo.transform.position = copyFrom.transform.position;
                copyTo.transform.rotation = copyFrom.transform.rotation;
            }
        }
    }
}
