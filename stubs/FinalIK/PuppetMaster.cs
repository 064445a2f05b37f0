// Stands in for PuppetMaster (RootMotion.Dynamics.PuppetMaster, Muscle, BipedRagdollCreator, BipedRagdollReferences):
// a ragdoll creator that adds a rigidbody, a capsule collider and a configurable joint to each ragdoll bone, and a
// puppet master whose muscles are those joints. Settings and state are kept; no muscle is simulated or pinned.
using System.Collections.Generic;
using UnityEngine;

namespace RootMotion.Dynamics
{
    [System.Serializable]
    public class Muscle
    {
        public enum Group
        {
            Hips,
            Spine,
            Head,
            Arm,
            Hand,
            Leg,
            Foot,
            Tail,
            Prop,
        }

        [System.Serializable]
        public class Props
        {
            public Group group;
            public float mappingWeight = 1f;
            public float pinWeight = 1f;
            public float muscleWeight = 1f;
            public float muscleDamper = 1f;
            public bool mapPosition;
        }

        public ConfigurableJoint joint;
        public Collider[] colliders = new Collider[0];
        public Props props = new Props();
    }

    public class PuppetMaster : MonoBehaviour
    {
        public enum State
        {
            Alive,
            Dead,
            Frozen,
        }

        public State state = State.Alive;
        public Muscle[] muscles = new Muscle[0];
        public float mappingWeight = 1f;
        public float pinWeight = 1f;
        public float muscleWeight = 1f;
        public float muscleSpring = 100f;
        public float muscleDamper;
        public float pinPow = 4f;
        public float pinDistanceFalloff = 5f;
        public bool angularPinning;
        public bool updateJointAnchors = true;
        public bool supportTranslationAnimation;
        public bool angularLimits;
        public bool internalCollisions;

        /// <summary>
        /// Sets up a puppet for a character whose bones carry a ragdoll: a new root object takes the character's
        /// place and holds it and a new "PuppetMaster" object, whose muscles are the ragdoll's joints.
        /// </summary>
        public static PuppetMaster SetUp(Transform target, int characterControllerLayer, int ragdollLayer)
        {
            // The two layer arguments are ignored here, while PuppetMaster's own SetUp puts the
            // character controller and the ragdoll on those layers.
            GameObject root = new GameObject(target.name + " Root");
            root.transform.SetParent(target.parent, false);
            root.transform.position = target.position;
            root.transform.rotation = target.rotation;
            target.SetParent(root.transform, true);

            GameObject puppetObject = new GameObject("PuppetMaster");
            puppetObject.transform.SetParent(root.transform, false);
            PuppetMaster puppetMaster = puppetObject.AddComponent<PuppetMaster>();

            List<Muscle> muscles = new List<Muscle>();
            foreach (ConfigurableJoint joint in target.GetComponentsInChildren<ConfigurableJoint>())
            {
                Muscle muscle = new Muscle();
                muscle.joint = joint;
                muscle.colliders = joint.GetComponents<Collider>();
                muscles.Add(muscle);
            }
            puppetMaster.muscles = muscles.ToArray();
            return puppetMaster;
        }
    }

    public struct BipedRagdollReferences
    {
        public Transform root;
        public Transform hips;
        public Transform spine;
        public Transform chest;
        public Transform head;
        public Transform leftUpperLeg;
        public Transform leftLowerLeg;
        public Transform leftFoot;
        public Transform rightUpperLeg;
        public Transform rightLowerLeg;
        public Transform rightFoot;
        public Transform leftUpperArm;
        public Transform leftLowerArm;
        public Transform leftHand;
        public Transform rightUpperArm;
        public Transform rightLowerArm;
        public Transform rightHand;
    }

    public class BipedRagdollCreator : MonoBehaviour
    {
        /// <summary>Which optional bones get ragdoll parts.</summary>
        public struct Options
        {
            public bool spine;
            public bool chest;
            public bool hands;
            public bool feet;
        }

        public static Options AutodetectOptions(BipedRagdollReferences r)
        {
            Options options = new Options();
            options.spine = r.spine != null;
            options.chest = r.chest != null;
            options.hands = r.leftHand != null && r.rightHand != null;
            options.feet = r.leftFoot != null && r.rightFoot != null;
            return options;
        }

        /// <summary>Adds a rigidbody, a capsule collider (sized to the bone) and a joint to each ragdoll bone.</summary>
        public static void Create(BipedRagdollReferences r, Options options)
        {
            Transform upperBody = options.chest ? r.chest : (options.spine ? r.spine : r.hips);
            AddPart(r.hips, options.spine ? r.spine : upperBody);
            if (options.spine)
            {
                AddPart(r.spine, options.chest ? r.chest : r.head);
            }
            if (options.chest)
            {
                AddPart(r.chest, r.head);
            }
            AddPart(r.head, null);
            AddLimb(r.leftUpperArm, r.leftLowerArm, r.leftHand, options.hands);
            AddLimb(r.rightUpperArm, r.rightLowerArm, r.rightHand, options.hands);
            AddLimb(r.leftUpperLeg, r.leftLowerLeg, r.leftFoot, options.feet);
            AddLimb(r.rightUpperLeg, r.rightLowerLeg, r.rightFoot, options.feet);
        }

        private static void AddLimb(Transform upper, Transform lower, Transform end, bool withEnd)
        {
            AddPart(upper, lower);
            AddPart(lower, end);
            if (withEnd)
            {
                AddPart(end, null);
            }
        }

        private static void AddPart(Transform bone, Transform nextBone)
        {
            if (bone == null)
            {
                return;
            }
            if (bone.GetComponent<Rigidbody>() == null)
            {
                bone.gameObject.AddComponent<Rigidbody>();
            }
            if (bone.GetComponent<Collider>() == null)
            {
                CapsuleCollider capsule = bone.gameObject.AddComponent<CapsuleCollider>();
                float length = nextBone != null ? Vector3.Distance(bone.position, nextBone.position) : 0.2f;
                capsule.height = length;
                capsule.radius = length * 0.2f;
            }
            if (bone.GetComponent<ConfigurableJoint>() == null)
            {
                // The joint gets no connected body here, so it holds the bone to the world, while
                // PuppetMaster's ragdoll creator connects each joint to the parent bone's
                // rigidbody.
                bone.gameObject.AddComponent<ConfigurableJoint>();
            }
        }
    }
}
