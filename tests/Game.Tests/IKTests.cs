// IK and skeleton attachment: a biped's skeleton found from its definition, props on bones, hand IK and aim.
using System.Collections.Generic;
using brivatia;
using Host;
using RootMotion.FinalIK;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so two booted games never drive
    /// the player loop at the same time.
    /// </summary>
    [Collection("Player loop")]
    public class IKTests
    {
        /// <summary>
        /// A biped character placed in the level: an entity whose model carries the animator and the skeleton
        /// (bones named as its definition says), and whose IK object carries the biped IK manager, the full-body and
        /// aim solvers and one eased weight per IK part.
        /// </summary>
        sealed class Biped
        {
            public EntityBase entity;
            public EntityComponentIKManagerBiped ik;
            public BipedSkeletonRuntimeInstance skeleton;
            public FullBodyBipedIK fullBody;
            public AimIK aim;
            public List<BipedIKManager.LimbData> limbs = new List<BipedIKManager.LimbData>();
            public Dictionary<string, Transform> bones = new Dictionary<string, Transform>();

            /// <summary>
            /// withIK false gives a bare entity with no model, skeleton or IK, which the crate test
            /// uses to reach the position-tracker path.
            /// </summary>
            public static Biped Place(string name, Vector3 position, bool withIK)
            {
                Biped b = new Biped();
                GameObject root = new GameObject(name);
                // Components added to an inactive object in Unity wait for activation to run Awake
                // and OnEnable, so the entity and IK pieces start only once the whole model below
                // is wired.
                root.SetActive(false);
                root.transform.position = position;
                b.entity = root.AddComponent<EntityBase>();
                b.entity.useDebugDialog = false;
                if (withIK)
                {
                    b.BuildModelAndIK(root);
                }
                // Activating here starts every component added above in one go.
                root.SetActive(true);
                return b;
            }

            void BuildModelAndIK(GameObject root)
            {
                GameObject definitionPrefab = PrefabAssets.Create("VillagerSkeletonDefinition");
                BipedSkeletonDefinition definition = definitionPrefab.AddComponent<BipedSkeletonDefinition>();

                GameObject model = BootAssets.Child(root, "Model");
                Animator animator = model.AddComponent<Animator>();
                // Only the hips, spine, head and both arms are built; no leg bones exist, so the
                // skeleton must leave the feet empty.
                Transform hips = Bone(model.transform, "john:hips_skel");
                Transform spine = Bone(Bone(hips, "john:spine_1_skel"), "john:spine_3_skel");
                Bone(Bone(spine, "john:spine_5_skel"), "john:head_skel");
                Bone(Bone(Bone(Bone(spine, "john:L_shoulder_skel"), "john:L_arm_skel"), "john:L_elbow_skel"), "john:L_hand_skel");
                // A bone exported without the postfix is still found by the plain name.
                Bone(Bone(Bone(Bone(spine, "john:R_shoulder_skel"), "john:R_arm_skel"), "john:R_elbow_skel"), "john:R_hand");
                bones["john:R_hand"].localPosition = new Vector3(0.5f, 1.2f, 0f);
                skeleton = model.AddComponent<BipedSkeletonRuntimeInstance>();
                skeleton.definition = definition;

                GameObject ikObject = BootAssets.Child(root, "IK");
                BipedIKManager manager = ikObject.AddComponent<BipedIKManager>();
                fullBody = ikObject.AddComponent<FullBodyBipedIK>();
                aim = ikObject.AddComponent<AimIK>();
                manager.fullBodyBipedIK = fullBody;
                manager.aimIK = aim;
                // One limb per IK part, in enum order, so limbs[(int)part] is the limb of that
                // part, as the hand test indexes it; Total is the count, not a part.
                for (int part = 0; part < (int)BipedIKLerp.eIKPart.Total; part++)
                {
                    BipedIKManager.LimbData limb = new BipedIKManager.LimbData();
                    limb.part = (BipedIKLerp.eIKPart)part;
                    limb.target = BootAssets.Child(ikObject, "Goal_" + limb.part).AddComponent<LerpableValue>();
                    // Equal up and down rates make a limb's weight ease in and out at the same
                    // speed.
                    limb.target.changeUpRate = 4f;
                    limb.target.changeDownRate = 4f;
                    limbs.Add(limb);
                }
                manager.limbs = limbs;

                ik = ikObject.AddComponent<EntityComponentIKManagerBiped>();
                ik.owningAnimator = animator;
                ik.bipedSkeletonInstance = skeleton;
                ik.bipedIKManager = manager;
            }

            /// <summary>
            /// Each bone sits 0.2 above its parent and is recorded by its full name, so tests can
            /// fetch the exact Transform the skeleton should find.
            /// </summary>
            Transform Bone(Transform parent, string name)
            {
                GameObject go = new GameObject(name);
                go.transform.SetParent(parent, false);
                go.transform.localPosition = new Vector3(0f, 0.2f, 0f);
                bones[name] = go.transform;
                return go.transform;
            }
        }

        /// <summary>
        /// The attachment object stays inactive while its private fields are set, so its startup
        /// sees the prop, entity, bone and offset together.
        /// </summary>
        static AttachToEntityBone Attach(GameObject prop, EntityBase entity, BipedSkeletonDefinition.eBone bone, Vector3 localPosition)
        {
            GameObject go = new GameObject("Attach " + prop.name);
            go.SetActive(false);
            AttachToEntityBone attach = go.AddComponent<AttachToEntityBone>();
            // These names must match the private fields exactly; GetField returns null for an
            // unknown name and SetValue on that null throws.
            typeof(AttachToEntityBone).GetField("_toAttach", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(attach, prop);
            attach._entity = entity.gameObject;
            typeof(AttachToEntityBone).GetField("bone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(attach, bone);
            // Without setLocalPosition the offset below is not applied after parenting.
            typeof(AttachToEntityBone).GetField("setLocalPosition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(attach, true);
            typeof(AttachToEntityBone).GetField("localPosition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(attach, localPosition);
            go.SetActive(true);
            return attach;
        }

        [Fact]
        public void LanternIsAttachedToTheBipedsRightHandBone()
        {
            using (BootedGame game = new BootedGame())
            {
                Biped villager = Biped.Place("Villager", new Vector3(5f, 0f, 5f), true);
                // The skeleton gets a few frames to resolve its bones before anything is attached
                // to them.
                game.Frames(3);

                GameObject lantern = new GameObject("Lantern");
                Attach(lantern, villager.entity, BipedSkeletonDefinition.eBone.RightHand, new Vector3(0f, -0.1f, 0f));
                game.Frames(2);

                // The right hand has no postfix, so this parent shows the fallback lookup also
                // serves attachments.
                Assert.Same(villager.bones["john:R_hand"], lantern.transform.parent);
                Assert.Equal(new Vector3(0f, -0.1f, 0f), lantern.transform.localPosition);
            }
        }

        [Fact]
        public void WithoutABipedSkeletonTheAttachmentGoesOnTheEntitysPositionTracker()
        {
            using (BootedGame game = new BootedGame())
            {
                Biped crate = Biped.Place("Crate", new Vector3(2f, 0f, 0f), false);
                game.Frames(3);

                GameObject label = new GameObject("Label");
                Attach(label, crate.entity, BipedSkeletonDefinition.eBone.Head, Vector3.up);
                game.Frames(2);

                // With no skeleton on the crate, the prop goes under the position tracker and the
                // Head bone asked for is not used.
                Assert.Same(crate.entity.PositionTracker, label.transform.parent);
                // Entity at (2, 0, 0) plus the local offset (0, 1, 0) gives the world position (2,
                // 1, 0).
                Assert.Equal(new Vector3(2f, 1f, 0f), label.transform.position);
            }
        }

        [Fact]
        public void SkeletonFindsBonesByFullNameThenWithoutPostfixAndLeavesMissingOnesEmpty()
        {
            using (BootedGame game = new BootedGame())
            {
                Biped villager = Biped.Place("Villager", Vector3.zero, true);
                game.Frames(3);

                Assert.True(villager.skeleton.IsReady);
                Assert.Same(villager.bones["john:head_skel"].gameObject, villager.skeleton.GetBone(BipedSkeletonDefinition.eBone.Head));
                Assert.Same(villager.bones["john:R_hand"].gameObject, villager.skeleton.GetBone(BipedSkeletonDefinition.eBone.RightHand));
                // No foot bone was built, so the lookup must give null rather than some other
                // bone.
                Assert.Null(villager.skeleton.GetBone(BipedSkeletonDefinition.eBone.LeftFoot));
                // The look-at target is the head bone's Transform.
                Assert.Same(villager.skeleton.GetBone(BipedSkeletonDefinition.eBone.Head).transform, villager.ik.MyLookAtMeTransform);
            }
        }

        [Fact]
        public void HandIKEasesInOntoTheRequestedPointWhileAskedAndEasesOutWhenNoLongerAsked()
        {
            using (BootedGame game = new BootedGame())
            {
                // This runs on the booted player's own IK rather than on a placed biped.
                BipedIKManager manager = game.Player.GetEntityComponent<EntityComponentIKManagerBiped>().bipedIKManager;
                FullBodyBipedIK fullBody = game.Player.GetComponentInChildren<FullBodyBipedIK>();
                GameObject railing = new GameObject("Railing");
                Vector3 grip = game.Player.transform.position + new Vector3(0.6f, 1.1f, 0.4f);
                IKEffector hand = fullBody.solver.rightHandEffector;

                // The request is renewed every frame; the weight eases toward 1 only while it
                // keeps arriving.
                for (int i = 0; i < 8; i++)
                {
                    manager.SetPositionalIK(BipedIKLerp.eIKPart.RightHand, 1f, grip, railing);
                    game.Frames(1);
                }
                // After 8 frames the weight is partway in, neither snapped to 1 nor still at 0.
                Assert.InRange(hand.positionWeight, 0.3f, 0.7f);

                for (int i = 0; i < 20; i++)
                {
                    manager.SetPositionalIK(BipedIKLerp.eIKPart.RightHand, 1f, grip, railing);
                    game.Frames(1);
                }
                // After 28 frames in all the weight is exactly 1, so it is clamped rather than
                // overshooting.
                Assert.Equal(1f, hand.positionWeight);
                Assert.Same(manager.limbs[(int)BipedIKLerp.eIKPart.RightHand].target.transform, hand.target);
                Assert.True(Vector3.Distance(grip, hand.target.position) < 0.001f);
                // Only the requested part moves; the other hand's weight stays 0.
                Assert.Equal(0f, fullBody.solver.leftHandEffector.positionWeight);

                // With no request for 20 frames the weight eases back to exactly 0.
                game.Frames(20);
                Assert.Equal(0f, hand.positionWeight);
            }
        }

        [Theory]
        [InlineData(0.5f, true)]
        [InlineData(3f, false)]
        public void ABarWithinReachOfTheStandingPlayerTakesItsHands(float distanceAhead, bool touched)
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 feet = game.Player.transform.position;
                GameObject barObject = new GameObject("Bar");
                // The bar starts 1 to the left at hand height and, with endOffset (2, 0, 0), runs
                // across to 1 on the right, passing in front of the player at distanceAhead.
                barObject.transform.position = feet + new Vector3(-1f, 1.1f, distanceAhead);
                IKTouchableCylinder bar = barObject.AddComponent<IKTouchableCylinder>();
                bar.endOffset = new Vector3(2f, 0f, 0f);
                // 40 frames give the hand weight time to settle at 1 or stay at 0.
                game.Frames(40);

                IKEffector hand = game.Player.GetComponentInChildren<FullBodyBipedIK>().solver.rightHandEffector;
                Assert.Equal(touched ? 1f : 0f, hand.positionWeight);
                if (touched)
                {
                    // Only y and z are checked, to 3 decimals, since the bar runs along x.
                    Assert.Equal(feet.y + 1.1f, hand.target.position.y, 3);
                    Assert.Equal(feet.z + distanceAhead, hand.target.position.z, 3);
                }
            }
        }

        [Fact]
        public void AimWeightMovesTowardTheDesiredAimAtTheAimRate()
        {
            using (BootedGame game = new BootedGame())
            {
                Biped villager = Biped.Place("Villager", Vector3.zero, true);
                // From these assertions, 0.5 after 15 frames means 1/30 per frame at rate 2, so 1
                // is reached by frame 30 and 35 frames end clamped at 1.
                villager.ik.aimOnOffRate = 2f;
                game.Frames(40);
                // No aim was requested yet, so the aim weight stays 0.
                Assert.Equal(0f, villager.aim.solver.IKPositionWeight);

                villager.ik.SetDesiredAim(1f);
                game.Frames(15);
                Assert.Equal(0.5f, villager.ik.GetCurrentAim(), 2);
                game.Frames(20);
                Assert.Equal(1f, villager.ik.GetCurrentAim());
            }
        }
    }
}
