/*
 * Holds a transform at the local pose it had when the rig was built, blended in by the constraint
 * weight. While creating the job, the binder reads the constrained object's local position and
 * rotation. Each animation frame, the job lerps the streamed position and slerps the streamed
 * rotation toward those stored values. FixTransformData supplies the transform and reports itself
 * invalid while it is null.
 */
using System;
using Unity.Burst;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

[BurstCompile]
public struct FixTransformJob : IWeightedAnimationJob
{
    public ReadWriteTransformHandle driven;
    public Quaternion initialRotation;
    public Vector3 initialPosition;
    public FloatProperty jobWeight { get; set; }

    public void ProcessRootMotion(AnimationStream stream) { }

    public void ProcessAnimation(AnimationStream stream)
    {
        float w = jobWeight.Get(stream);

        Vector3 position = driven.GetLocalPosition(stream);
        Quaternion rotation = driven.GetLocalRotation(stream);

        // At w 0.5 the result lies halfway between the animated pose and the stored pose, while w
        // 0 leaves the animation untouched.
        driven.SetLocalPosition(stream, Vector3.Lerp(position, initialPosition, w));
        driven.SetLocalRotation(stream, Quaternion.Slerp(rotation, initialRotation, w));
    }
}

[Serializable]
public struct FixTransformData : IAnimationJobData
{
    [SyncSceneToStream]
    public Transform constrainedObject;

    public bool IsValid()
    {
        if (constrainedObject == null)
            return false;

        return true;
    }

    public void SetDefaultValues()
    {
        constrainedObject = null;
    }
}

public class FixTransformBinder : AnimationJobBinder<FixTransformJob, FixTransformData>
{
    public override FixTransformJob Create(Animator animator, ref FixTransformData data, Component component)
    {
        return new FixTransformJob
        {
            driven = ReadWriteTransformHandle.Bind(animator, data.constrainedObject),
            initialRotation = data.constrainedObject.localRotation,
            initialPosition = data.constrainedObject.localPosition
        };
    }

    public override void Destroy(FixTransformJob job)
    { }
}

[DisallowMultipleComponent]
public class FixTransform : RigConstraint<FixTransformJob, FixTransformData, FixTransformBinder> { }
