// Animation helpers and tweening: progress fed to animators, eased and smoothed values, the curve manager.
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class AnimationHelpersTests
    {
        [Fact]
        public void ControllerFeedsProgressToTheAnimatorWithEnterAndExitTriggers()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject lever = new GameObject("Lever");
                Animator animator = lever.AddComponent<Animator>();
                AnimationControlDataLinearPlusInOut control = lever.AddComponent<AnimationControlDataLinearPlusInOut>();
                control.animatorLocation = lever;
                control.sendTriggerOnStart = true;
                control.sendTriggerOnExit = true;
                control.startTrigger = "trigger_interaction_lever";
                AnimationControllerSimple controller = new GameObject("LeverController").AddComponent<AnimationControllerSimple>();
                controller.matchedAnimators = new System.Collections.Generic.List<AnimationControlData> { control };
                game.Frames(2);

                controller.OnReceive(0.6f);
                game.Frames(2);
                Assert.Equal(0.6f, animator.GetFloat("layer_interaction_progress"));
                Assert.True(animator.GetBool("trigger_interaction_lever"));
                Assert.False(animator.GetBool("trigger_interaction_exit"));

                animator.ResetTrigger("trigger_interaction_lever");
                controller.OnReceive(0f);
                game.Frames(2);
                Assert.Equal(0f, animator.GetFloat("layer_interaction_progress"));
                Assert.True(animator.GetBool("trigger_interaction_exit"));
                Assert.False(animator.GetBool("trigger_interaction_lever"));
            }
        }

        [Theory]
        [InlineData(2f, 1f, 1.5f, 1f)]
        [InlineData(0f, 1f, 1.5f, 1.5f)]
        [InlineData(2f, 0.5f, -1f, -0.25f)]
        public void LerpableValueMovesAtItsRisingOrFallingRateAndJumpsWhenTheRateIsZero(float upRate, float downRate, float target, float afterHalfASecond)
        {
            using (BootedGame game = new BootedGame())
            {
                LerpableValue value = new GameObject("Value").AddComponent<LerpableValue>();
                value.changeUpRate = upRate;
                value.changeDownRate = downRate;
                game.Frames(1);

                value.TargetValue = target;
                game.Frames(30);

                Assert.Equal(afterHalfASecond, value.currentValue, 3);
            }
        }

        [Fact]
        public void LerpableDegreesTurnTheShortWayRound()
        {
            using (BootedGame game = new BootedGame())
            {
                LerpableValueDegrees heading = new GameObject("Heading").AddComponent<LerpableValueDegrees>();
                heading.changeUpRate = 40f;
                heading.changeDownRate = 40f;
                heading.ResetValue(350f);
                game.Frames(1);

                heading.TargetValue = 10f;
                game.Frames(15);
                Assert.InRange(heading.currentValue, 355f, 365f);

                game.Frames(30);
                Assert.Equal(10f, heading.currentValue);
            }
        }

        /// <summary>A dummy blended half and half between two poses holds its hand halfway between them, and keeps the
        /// turn both poses share.</summary>
        [Fact]
        public void DummyBlendedHalfAndHalfSitsBetweenItsTwoPoses()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject dummyObject = Level.Object("JohnDummy", Vector3.zero);
                DummyAnimator dummy = dummyObject.AddComponent<DummyAnimator>();
                System.Collections.Generic.List<Transform> poses = new System.Collections.Generic.List<Transform>();
                for (int i = 0; i < 2; i++)
                {
                    Transform pose = Level.Object("Pose" + i, Vector3.zero).transform;
                    Level.Object("Hand", new Vector3(0f, 0.2f + i * 0.4f, 0f), pose.gameObject).transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
                    poses.Add(pose);
                }
                Level.Set(dummy, "poses", poses);
                Level.Wake(dummy);
                game.Frames(1);

                dummy.BlendPoses(new[] { 0, 1 }, new[] { 0.5f, 0.5f });
                Transform hand = dummy.dummy.GetChild(0);
                Assert.Equal(0.4f, hand.localPosition.y, 3);
                Assert.Equal(90f, hand.localEulerAngles.y, 1);
            }
        }

        /// <summary>The start's curve manager eases along the curve named for each type: a quarter of the way in, the
        /// sine easings are where their sines are (within the fit of their two-key curves).</summary>
        [Fact]
        public void CurveManagerEvaluatesTheCurveNamedForAType()
        {
            using (BootedGame game = new BootedGame())
            {
                Assert.Equal(0.25f, CurveManager.EvaluateCurve(CurveBase.eType.Linear, 0.25f), 4);
                Assert.Equal(0.0761f, CurveManager.EvaluateCurve(CurveBase.eType.EaseInSine, 0.25f), 0.015f);
                Assert.Equal(0.3827f, CurveManager.EvaluateCurve(CurveBase.eType.EaseOutSine, 0.25f), 0.015f);
                Assert.Equal(0.1464f, CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, 0.25f), 0.015f);
            }
        }
    }
}
