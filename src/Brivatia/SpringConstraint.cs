/*
 * Adds an Animation Rigging constraint that makes one transform trail a point held at a fixed
 * offset from another transform, using a damped spring. SpringBinder records the bind-pose offset
 * and initial positions into a SpringJob. The job then runs each animation frame, advancing the
 * spring in fixed substeps, writing the driven position and taking the blended target rotation
 * directly. SpringData supplies the two transforms and the stiffness, damping and mass, which the
 * job reads from the stream as animatable properties.
 */
using System;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Assertions;

namespace Brivatia
{
    using UnityEngine.Animations;
    using UnityEngine.Jobs;
    using Unity.Collections;
    using Unity.Burst;

    [Unity.Burst.BurstCompile]
    public struct SpringJob : IWeightedAnimationJob
    {
        /// <summary>
        /// Substep length, about one 60 Hz frame.
        /// </summary>
        const float k_FixedDt = 0.01667f;

        public ReadWriteTransformHandle driven;
        public ReadOnlyTransformHandle source;
        public FloatProperty stiffnessProperty;
        public FloatProperty dampingProperty;
        public FloatProperty massProperty;
        public FloatProperty jobWeight { get; set; }

        // Starting local offset of the driven TranslationHandle relative to the source
        public AffineTransform localBindTx;
        /// <summary>
        /// The previous and current driven poses carry the integrator's state across frames;
        /// velocity is implicit in their difference.
        /// </summary>
        public AffineTransform prevDrivenTx;
        public AffineTransform currentDrivenTx;

        public void ProcessRootMotion(AnimationStream stream)
        {
        }

        public void ProcessAnimation(AnimationStream stream)
        {
            float weight = jobWeight.Get(stream);
            // Absolute value lets reversed playback still advance the spring forward.
            float dt = Mathf.Abs(stream.deltaTime);

            driven.GetGlobalTR(stream, out Vector3 pos, out Quaternion rot);

            var stiffness = stiffnessProperty.Get(stream);
            var damping = dampingProperty.Get(stream);
            var mass = massProperty.Get(stream);

            if ((weight > 0f) && (dt > 0f))
            {
                Vector3 srcPos;
                Quaternion srcRot;

                source.GetGlobalTR(stream, out srcPos, out srcRot);

                // The target is the source pose composed with the bind offset, then pulled toward
                // the animated pose as weight falls below 1.
                AffineTransform targetTx = new AffineTransform(srcPos, srcRot) * localBindTx;
                targetTx.translation = Vector3.Lerp(pos, targetTx.translation, weight);

                targetTx.rotation = Quaternion.Slerp(rot, targetTx.rotation, weight);

                // Each pass subtracts a full substep, so the last one is shorter. Example: dt 0.04
                // runs 0.01667, 0.01667 and 0.00666.
                while (dt > 0f)
                {
                    float fixedDt = Mathf.Min(k_FixedDt, dt);

                    TranslationSpring(ref currentDrivenTx, ref prevDrivenTx, targetTx.translation, stiffness, damping, mass, fixedDt);

                    dt -= k_FixedDt;
                }

                // Only translation is sprung; rotation is set from the weighted target directly.
                driven.SetGlobalTR(stream, currentDrivenTx.translation, targetTx.rotation, false);
            }
            else
            {
                // While inactive, previous and current track the animated pose.
                prevDrivenTx.Set(pos, rot);
                currentDrivenTx.Set(pos, rot);
                // Resetting both poses to the animated pose means that, when reactivated, the
                // spring starts at rest from there.
                AnimationRuntimeUtils.PassThrough(stream, driven);
            }
        }

        /// <summary>
        /// Position Verlet step: the new position extrapolates from the last two positions, plus
        /// acceleration * dt². The velocity term here is the raw displacement between substeps, not
        /// divided by dt.
        /// </summary>
        public void TranslationSpring(ref AffineTransform currentTx, ref AffineTransform previousTx, Vector3 target, float stiffness, float damping, float mass, float dt)
        {
            Vector3 distanceToTarget = (target - currentTx.translation) * stiffness;

            Vector3 velocity = (currentTx.translation - previousTx.translation);

            // Mass must be non-zero; a mass of 0 gives an infinite or NaN acceleration.
            Vector3 acceleration = (distanceToTarget - velocity * damping) / mass;

            Vector3 temp = currentTx.translation;

            currentTx.translation = 2 * currentTx.translation - previousTx.translation + acceleration * dt * dt;

            previousTx.translation = temp;
        }
    }

    [Serializable]
    public struct SpringData : IAnimationJobData
    {
        [SyncSceneToStream] public Transform constrainedObject;
        [SyncSceneToStream] public Transform sourceObject;
        [SyncSceneToStream] public float stiffness;
        [SyncSceneToStream] public float damping;
        [SyncSceneToStream] public float mass;

        public bool IsValid()
        {
            // A constraint that drives its own source, or lacks either transform, is rejected.
            if (constrainedObject == null || sourceObject == null ||
                constrainedObject == sourceObject)
            {
                return false;
            }

            return true;
        }

        public void SetDefaultValues()
        {
            constrainedObject = null;
            sourceObject = null;
            stiffness = 10;
            damping = 10;
            mass = 1;
        }
    }

    public class SpringBinder : AnimationJobBinder<SpringJob, SpringData>
    {
        public override SpringJob Create(Animator animator, ref SpringData data, Component component)
        {
            var job = new SpringJob();

            job.driven = ReadWriteTransformHandle.Bind(animator, data.constrainedObject);
            job.source = ReadOnlyTransformHandle.Bind(animator, data.sourceObject);
            job.stiffnessProperty = FloatProperty.Bind(animator, component, BrivatiaUtils.ConstructConstraintDataPropertyName(nameof(data.stiffness)));
            job.dampingProperty = FloatProperty.Bind(animator, component, BrivatiaUtils.ConstructConstraintDataPropertyName(nameof(data.damping)));
            job.massProperty = FloatProperty.Bind(animator, component, BrivatiaUtils.ConstructConstraintDataPropertyName(nameof(data.mass)));

            // Setup starting world position offsets
            var srcBindTx = new AffineTransform(data.sourceObject.position, data.sourceObject.rotation);
            var drivenBindTx = new AffineTransform(data.constrainedObject.position, data.constrainedObject.rotation);
            // Driven pose expressed in the source's frame at bind time; ProcessAnimation reapplies
            // it to the live source pose.
            job.localBindTx = srcBindTx.InverseMul(drivenBindTx);
            job.prevDrivenTx = drivenBindTx;
            job.currentDrivenTx = drivenBindTx;

            return job;
        }

        public override void Destroy(SpringJob job)
        {
        }
    }

    [DisallowMultipleComponent]
    public class SpringConstraint : RigConstraint<SpringJob, SpringData, SpringBinder> { }
}
