using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

/// <summary>
/// Jiggle for a bone chain (a tail, antenna or cable), run by the JiggleChain constraint. The root
/// joint keeps its animated pose; every later joint is a Verlet particle pulled back toward its
/// animated position by stiffness, losing damping of its velocity each step and falling under
/// gravity, with the bone lengths kept. Each bone is then turned so it points at its jiggled child.
/// The job weight blends between the animated and the jiggled pose.
/// </summary>
public struct JiggleChainJob : IWeightedAnimationJob
{
    /// <summary>
    /// Steps of about 60 Hz, so the motion does not depend on the frame rate.
    /// </summary>
    const float k_FixedDt = 0.01667f;

    public NativeArray<ReadWriteTransformHandle> chain;
    /// <summary>
    /// Distance from each joint to the one before it at bind time (the root's entry is unused).
    /// </summary>
    public NativeArray<float> linkLengths;

    /// <summary>
    /// Particle state kept between frames; the difference of the two is the velocity per step.
    /// </summary>
    public NativeArray<Vector3> currentPositions;
    public NativeArray<Vector3> previousPositions;

    /// <summary>
    /// Scratch for this frame's animated pose.
    /// </summary>
    public NativeArray<Vector3> animatedPositions;
    public NativeArray<Quaternion> animatedRotations;

    public FloatProperty stiffnessProperty;
    public FloatProperty dampingProperty;
    public FloatProperty gravityProperty;
    public FloatProperty jobWeight { get; set; }

    public void ProcessRootMotion(AnimationStream stream)
    {
    }

    public void ProcessAnimation(AnimationStream stream)
    {
        int count = chain.Length;
        for (int i = 0; i < count; i++)
        {
            chain[i].GetGlobalTR(stream, out Vector3 position, out Quaternion rotation);
            animatedPositions[i] = position;
            animatedRotations[i] = rotation;
        }

        float weight = jobWeight.Get(stream);
        // Abs lets reversed playback still advance the simulation.
        float dt = Mathf.Abs(stream.deltaTime);

        if (weight <= 0f || dt <= 0f || count < 2)
        {
            // While inactive the particles rest on the animated pose, so switching on starts
            // without a jolt.
            for (int i = 0; i < count; i++)
            {
                currentPositions[i] = animatedPositions[i];
                previousPositions[i] = animatedPositions[i];
                AnimationRuntimeUtils.PassThrough(stream, chain[i]);
            }
            return;
        }

        float stiffness = Mathf.Max(0f, stiffnessProperty.Get(stream));
        float damping = Mathf.Clamp01(dampingProperty.Get(stream));
        Vector3 gravity = Vector3.down * gravityProperty.Get(stream);

        currentPositions[0] = animatedPositions[0];
        previousPositions[0] = animatedPositions[0];

        while (dt > 0f)
        {
            float stepDt = Mathf.Min(k_FixedDt, dt);
            Step(stiffness, damping, gravity, stepDt);
            dt -= k_FixedDt;
        }

        // Blend toward the animated pose by weight, then aim each bone at its child: the rotation
        // that turns the animated bone direction onto the jiggled one is applied on top of the
        // animated rotation. The tip keeps its parent's turn.
        Quaternion turn = Quaternion.identity;
        for (int i = 0; i < count; i++)
        {
            Vector3 position = Vector3.Lerp(animatedPositions[i], currentPositions[i], weight);
            if (i + 1 < count)
            {
                Vector3 animatedDir = animatedPositions[i + 1] - animatedPositions[i];
                Vector3 jiggledDir = Vector3.Lerp(animatedPositions[i + 1], currentPositions[i + 1], weight) - position;
                if (animatedDir.sqrMagnitude > 0f && jiggledDir.sqrMagnitude > 0f)
                {
                    turn = Quaternion.FromToRotation(animatedDir, jiggledDir);
                }
            }
            chain[i].SetGlobalTR(stream, position, turn * animatedRotations[i], false);
        }
    }

    /// <summary>
    /// One Verlet step: x' = x + (x - xPrev)(1 - damping) + a dt², with a = stiffness (animated -
    /// x) + gravity; then each joint is put back at its bone length from its (already solved)
    /// parent.
    /// </summary>
    void Step(float stiffness, float damping, Vector3 gravity, float dt)
    {
        int count = chain.Length;
        for (int i = 1; i < count; i++)
        {
            Vector3 current = currentPositions[i];
            Vector3 velocity = (current - previousPositions[i]) * (1f - damping);
            Vector3 acceleration = (animatedPositions[i] - current) * stiffness + gravity;
            previousPositions[i] = current;
            currentPositions[i] = current + velocity + acceleration * (dt * dt);
        }

        for (int i = 1; i < count; i++)
        {
            Vector3 fromParent = currentPositions[i] - currentPositions[i - 1];
            float length = fromParent.magnitude;
            if (length > 0f)
            {
                currentPositions[i] = currentPositions[i - 1] + fromParent * (linkLengths[i] / length);
            }
        }
    }
}

[Serializable]
public struct JiggleChainData : IAnimationJobData
{
    /// <summary>
    /// The chain runs from root down to tip, which must be below root in the hierarchy.
    /// </summary>
    [SyncSceneToStream] public Transform root;
    [SyncSceneToStream] public Transform tip;
    /// <summary>
    /// Pull back toward the animated pose, per second squared.
    /// </summary>
    [SyncSceneToStream] public float stiffness;
    /// <summary>
    /// Share of the velocity lost each step, 0 to 1.
    /// </summary>
    [SyncSceneToStream] public float damping;
    /// <summary>
    /// Downward acceleration on the joints.
    /// </summary>
    [SyncSceneToStream] public float gravity;

    public bool IsValid()
    {
        return root != null && tip != null && root != tip && tip.IsChildOf(root);
    }

    public void SetDefaultValues()
    {
        root = null;
        tip = null;
        stiffness = 100f;
        damping = 0.1f;
        gravity = 0f;
    }
}

public class JiggleChainBinder : AnimationJobBinder<JiggleChainJob, JiggleChainData>
{
    /// <summary>
    /// Binds the chain from root to tip and starts every particle at rest on the bind pose.
    /// </summary>
    public override JiggleChainJob Create(Animator animator, ref JiggleChainData data, Component component)
    {
        List<Transform> transforms = new List<Transform>();
        for (Transform t = data.tip; t != null; t = t.parent)
        {
            transforms.Add(t);
            if (t == data.root)
            {
                break;
            }
        }
        transforms.Reverse();

        int count = transforms.Count;
        var job = new JiggleChainJob();
        job.chain = new NativeArray<ReadWriteTransformHandle>(count, Allocator.Persistent);
        job.linkLengths = new NativeArray<float>(count, Allocator.Persistent);
        job.currentPositions = new NativeArray<Vector3>(count, Allocator.Persistent);
        job.previousPositions = new NativeArray<Vector3>(count, Allocator.Persistent);
        job.animatedPositions = new NativeArray<Vector3>(count, Allocator.Persistent);
        job.animatedRotations = new NativeArray<Quaternion>(count, Allocator.Persistent);

        for (int i = 0; i < count; i++)
        {
            Vector3 position = transforms[i].position;
            job.chain[i] = ReadWriteTransformHandle.Bind(animator, transforms[i]);
            job.linkLengths[i] = i > 0 ? Vector3.Distance(transforms[i - 1].position, position) : 0f;
            job.currentPositions[i] = position;
            job.previousPositions[i] = position;
        }

        job.stiffnessProperty = FloatProperty.Bind(animator, component, BrivatiaUtils.ConstructConstraintDataPropertyName(nameof(data.stiffness)));
        job.dampingProperty = FloatProperty.Bind(animator, component, BrivatiaUtils.ConstructConstraintDataPropertyName(nameof(data.damping)));
        job.gravityProperty = FloatProperty.Bind(animator, component, BrivatiaUtils.ConstructConstraintDataPropertyName(nameof(data.gravity)));

        return job;
    }

    public override void Destroy(JiggleChainJob job)
    {
        job.chain.Dispose();
        job.linkLengths.Dispose();
        job.currentPositions.Dispose();
        job.previousPositions.Dispose();
        job.animatedPositions.Dispose();
        job.animatedRotations.Dispose();
    }
}
