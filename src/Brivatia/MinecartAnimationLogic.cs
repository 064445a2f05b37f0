/*
 * Animates a minecart from its Rigidbody's velocity each Update. It spins the wheel transforms,
 * feeds a normalised speed to the bucket Animator, and jitters the bucket contents with Perlin
 * noise. Content offsets are computed by a Burst parallel job into a persistent NativeArray and
 * completed at once on the main thread. Each offset is then added to the local position that
 * transform had in Awake. The noise amount and its time step both scale with per-axis speed, so a
 * stationary cart's contents sit at their initial positions.
 */
using UnityEngine;

using Unity.Mathematics;
using Unity.Jobs;
using Unity.Burst;
using Unity.Collections;
using System.Collections.Generic;
using static Unity.Mathematics.noise;
using static Unity.Mathematics.math;

namespace brivatia
{
    public class MinecartAnimationLogic : MonoBehaviour
    {
        [Header("Required References")]
        public Animator m_Animator;
        public Rigidbody m_Body;

        [Header("Wheel Rotation")]
        public List<Transform> m_Wheels = new List<Transform>();

        [Header("Bucket Wobble Animation")]
        /// <summary>
        /// The maximum square magnitude of the rigidbody - tweaking this changes how fast the bucket jiggles
        /// </summary>
        [Tooltip("The maximum square magnitude of the rigidbody - tweaking this changes how fast the bucket jiggles")]
        public float m_MaxSqrMag = 1.73f;
        /// <summary>
        /// Per-axis scale of the noise offset applied to bucket contents, in local units, before
        /// the speed-based amount multiplies it.
        /// </summary>
        public Vector3 m_localPositionOffsetAmount = Vector3.one * 0.01f;

        private int m_CachedAnimSpeedID;

        [Header("Bucket Contents Procedural Anim")]
        public Transform[] m_BucketContentsTransforms;

        [Min(1e-3f)]
        public float m_velocityAffectsProceduralAnimMaxValue = 2.0f;

        [Min(0f)]
        public float m_proceduralAnimWobbleSpeedMultiplier = 1f;

        // Just a private variable we internally use to keep track of how "procedural" the bucket contents should be moving
        float3 m_proceduralAnimNoiseTime;

        /// <summary>
        /// Allocated with Allocator.Persistent in Awake only when there are contents, and disposed
        /// in OnDestroy only if created.
        /// </summary>
        NativeArray<float3> m_BucketContentsInitialLocalPositions;
        NativeArray<float3> m_BucketContentsOffsetLocalPositions;

        UpdateBucketContentsAnimationJob m_updateBucketContentsAnimationJob;

        private void Awake()
        {
            m_CachedAnimSpeedID = Animator.StringToHash("Speed");

            if (m_BucketContentsTransforms.Length > 0)
            {
                if (!m_BucketContentsInitialLocalPositions.IsCreated)
                    m_BucketContentsInitialLocalPositions = new NativeArray<float3>(m_BucketContentsTransforms.Length, Allocator.Persistent);
                if (!m_BucketContentsOffsetLocalPositions.IsCreated)
                    m_BucketContentsOffsetLocalPositions = new NativeArray<float3>(m_BucketContentsTransforms.Length, Allocator.Persistent, NativeArrayOptions.ClearMemory);

                for (int i = 0; i < m_BucketContentsTransforms.Length;++i)
                {
                    m_BucketContentsInitialLocalPositions[i] = m_BucketContentsTransforms[i].localPosition;
                    m_BucketContentsOffsetLocalPositions[i] = float3.zero;
                }
            }

            // Gives each instance its own starting point in noise space, with each component
            // between 0 and 1.
            m_proceduralAnimNoiseTime = math.abs(UnityEngine.Random.insideUnitSphere);
        }

        private void OnDestroy()
        {
            if (m_BucketContentsOffsetLocalPositions.IsCreated) m_BucketContentsOffsetLocalPositions.Dispose();
            if (m_BucketContentsInitialLocalPositions.IsCreated) m_BucketContentsInitialLocalPositions.Dispose();
        }

        void UpdateWheels()
        {
            for (int i = 0; i < m_Wheels.Count; i++)
            {
                // Turns every wheel about its local forward axis by twice the speed in degrees,
                // negated when velocity has a positive component along the body's right; the angle
                // is applied once per Update call.
                m_Wheels[i].Rotate(Vector3.forward, Vector3.Dot(m_Body.transform.right, m_Body.velocity) > 0 ? -m_Body.velocity.magnitude * 2 : m_Body.velocity.magnitude * 2);
            }
        }

        void UpdateBucketAnimator()
        {
            // Example with the default m_MaxSqrMag of 1.73: velocity (0.5, 0.5, 0.5) gives 0.75 /
            // 1.73 ≈ 0.43, while (1, 1, 1) gives 3 / 1.73 ≈ 1.73, which is capped to 1 below.
            float animSpeed = m_Body.velocity.sqrMagnitude / m_MaxSqrMag;

            if (Mathf.Abs(animSpeed) > 1.0f)
                animSpeed = 1.0f * Mathf.Sign(animSpeed);

            m_Animator.SetFloat(m_CachedAnimSpeedID, animSpeed);
        }

        void UpdateBucketContentsProceduralAnimation()
        {
            // Maps absolute velocity per axis from [0, max] to [0, 1] and clamps it; with max 2,
            // velocity (1, 0, -3) gives (0.5, 0, 1) and a total of about 1.12.
            float3 velocityBasedAmounts = math.saturate(math.remap(float3.zero, m_velocityAffectsProceduralAnimMaxValue * new float3(1.0f), float3.zero, new float3(1.0f), math.abs(m_Body.velocity)));
            float total = math.length(velocityBasedAmounts);

            m_proceduralAnimNoiseTime += Time.deltaTime * velocityBasedAmounts * m_proceduralAnimWobbleSpeedMultiplier;

            if (m_BucketContentsTransforms.Length > 0)
            {
                m_updateBucketContentsAnimationJob.bucketContentsOffsetLocalPositions = m_BucketContentsOffsetLocalPositions;
                m_updateBucketContentsAnimationJob.proceduralAnimNoiseTime = m_proceduralAnimNoiseTime;
                m_updateBucketContentsAnimationJob.amount = total;
                m_updateBucketContentsAnimationJob.localPositionOffsetAmount = m_localPositionOffsetAmount;

                // Runs in batches of 8 indices; Complete blocks so the offsets are ready before
                // the transforms are written.
                JobHandle jobHandle = m_updateBucketContentsAnimationJob.Schedule(m_BucketContentsOffsetLocalPositions.Length, 8);
                jobHandle.Complete();

                for (int i = 0; i < m_BucketContentsTransforms.Length; ++i)
                {
                    // Set local pos
                    m_BucketContentsTransforms[i].localPosition = m_BucketContentsOffsetLocalPositions[i] + m_BucketContentsInitialLocalPositions[i];
                }
            }
        }

        private void Update()
        {
            if (!m_Animator || !m_Body)
                return;

            UpdateWheels();
            UpdateBucketAnimator();
            UpdateBucketContentsProceduralAnimation();
        }
        private void OnDrawGizmos()
        {
            if (m_Body != null)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawLine(m_Body.transform.position, m_Body.transform.position + m_Body.transform.forward * 5);
            }

            if (m_Wheels != null)
            {
                Gizmos.color = Color.blue;
                for (int i = 0; i < m_Wheels.Count; i++)
                {
                    Gizmos.DrawLine(m_Wheels[i].position, m_Wheels[i].position + m_Wheels[i].forward);
                }
            }
        }

        /// <summary>
        /// Writes one noise offset per bucket item; each item samples noise at the shared time plus
        /// its own index, so the items move differently from one another.
        /// </summary>
        [BurstCompile]
        struct UpdateBucketContentsAnimationJob : IJobParallelFor
        {
            [ReadOnly]
            public float3 proceduralAnimNoiseTime;

            [ReadOnly]
            public float3 localPositionOffsetAmount;

            [ReadOnly]
            public float amount;

            [WriteOnly]
            public NativeArray<float3> bucketContentsOffsetLocalPositions;
            
            public void Execute(int index)
            {
                float3 i3 = new float3(index);

                // Just using some cheap perlin noise to offset the positions with a "randomised" set of values
                float3 offset = new float3(cnoise(proceduralAnimNoiseTime + i3), cnoise(proceduralAnimNoiseTime + i3), cnoise(proceduralAnimNoiseTime + i3)) * localPositionOffsetAmount * amount;
                
                bucketContentsOffsetLocalPositions[index] = offset;
            }
        }
    }
}
