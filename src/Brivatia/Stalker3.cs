/*
 * Renders a creature body procedurally along a curve fitted through a chain of spine bones, and
 * drives its rig weights and freeze effects. Each LateUpdate the bones are read into local-space
 * control points. A Burst job then evaluates a centripetal Catmull-Rom curve at 30 evenly spaced
 * arc-length offsets, writing positions and rotations straight into two 30x1 float textures. A
 * camera draw callback binds those textures, along with part counts, neck and tail markers and
 * inflate parameters, and issues one procedural draw. Rig weights follow the procedural blend and
 * freeze state on the physics step, and the component also runs in edit mode.
 */
using Brivatia.SortUtils;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;
using UnityEngine.Assertions;
using Unity.Jobs;
using Unity.Collections;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine.Rendering;
using ArrayExtensions = Brivatia.SortUtils.ArrayExtensions;

namespace Brivatia {
    /// <summary>
    /// Execution order 100 places its updates after default-order scripts, so bones they move are
    /// read in their final pose.
    /// </summary>
    [ExecuteAlways]
    [DefaultExecutionOrder(100)]
    public class Stalker3 : BaseStalker {
        [Header("Rendering")] public Material material;

        /// <summary>
        /// The five part counts sum to the instance count. Each instance gets 48 triangles in the
        /// draw, and nothing is drawn when the sum is zero.
        /// </summary>
        [Min(0)]
        public int bodyInstances = 15;

        [Min(0)]
        public int tailInstances = 15;

        [Min(0)]
        public int coreInstances = 15;

        [Min(0)]
        public int headInstances = 1;

        [Min(0)]
        public int chestInstances = 2;
        [Min(0)]
        public int seed;

        public Transform neckBone;
        public Transform tailBone;

        public bool disableRendering;

        /// <summary>
        /// Number of curve samples, which is also the width of both data textures and the length of
        /// the offsets array.
        /// </summary>
        private const int curveSamples = 30;
        private Bounds bounds;
        private float time;

        Texture2D positionTexture;
        Texture2D rotationTexture;
        NativeArray<float4> positionTextureNativeArray;
        NativeArray<float4> rotationTextureNativeArray;
        private NativeArray<float> offsetsNativeArray;
        /// <summary>
        /// Normalized arc-length positions of neckBone and tailBone along the spine, or -1 when
        /// that bone is not in spineBones.
        /// </summary>
        float neckStart;
        float tailStart;
        MaterialPropertyBlock materialProps;
        private CameraDrawCallback drawCallback;

        [Header("Rig Hooks")] 
        public Transform rigLookEffector;
        public Rig keyframeControlRig;
        public Rig idleMovementRig;
        public Rig crouchRig;
        public Rig[] hipRigs;

        private Animator animator;
        /// <summary>
        /// Captured on enable, so the effector can return to its rest spot when there is no look
        /// target.
        /// </summary>
        private Vector3 initialRigLookEffectorPosition;
        private bool isLooking;

        /// <summary>
        /// Control points in this object's local space: one per bone plus a mirrored point at each
        /// end, with w holding the bone's local x scale. The up points use the same layout with w
        /// set to zero.
        /// </summary>
        float4[] spinePositions;
        float4[] spineUpPositions;
        /// <summary>
        /// Distances between consecutive bones (one fewer than the bones) and their total, used to
        /// map a 0..1 offset to arc length.
        /// </summary>
        float[] spineLengths;
        float spineLength;
        /// <summary>
        /// Persistent copies, refreshed every update, that the job reads.
        /// </summary>
        NativeArray<float4> spinePositionsNativeArray;
        NativeArray<float4> spineUpPositionsNativeArray;
        NativeArray<float> spineLengthsNativeArray;

        [Header("Spine")] public Transform[] spineBones;
        public Transform chestBone;

        private BuildTransformsJob buildTransformsJob;
        private JobHandle buildTransformsJobHandle;

        private bool started;

        private StalkerLegs2 legs;
        private StalkerInflateEffector inflateEffector;

        public ParticleSystem freezeVFX;
        public ParticleSystem bodyFX;
        public GameObject blueLight;
        public GameObject redLight;
        public GameObject legVFX;

#region Rendering

        private void RendererEnable() {
            // Stopping any previous callback first keeps a re-enable from leaving an older one
            // drawing.
            drawCallback?.Stop();
            drawCallback = new CameraDrawCallback(gameObject, Draw);

            time = 0;
            positionTexture = new Texture2D(curveSamples, 1, TextureFormat.RGBAFloat, false, true);
            rotationTexture = new Texture2D(curveSamples, 1, TextureFormat.RGBAFloat, false, true);
            // These arrays view the texture memory itself, so texels the job writes are uploaded
            // by Apply without a copy.
            positionTextureNativeArray = positionTexture.GetRawTextureData<float4>();
            rotationTextureNativeArray = rotationTexture.GetRawTextureData<float4>();
            materialProps = new MaterialPropertyBlock();

            // Offsets run evenly from 0 to 1 inclusive: with 30 samples entry i is i/29, so entry
            // 29 is exactly 1.
            var offsets = new float[curveSamples];
            for (int i = 0; i < offsets.Length; i++) {
                offsets[i] = i / (float)(offsets.Length - 1);
            }
            offsetsNativeArray = new NativeArray<float>(offsets, Allocator.Persistent);
        }

        private void RendererDisable() {
            drawCallback.Stop();
            if (offsetsNativeArray.IsCreated) {
                offsetsNativeArray.Dispose();
            }
        }

        private void RendererUpdate() {
            if (!ready) {
                return;
            }

            if (disableRendering) {
                return;
            }
            
            // _StalkerTime stops advancing while frozen.
            if (!freeze) {
                time += Time.deltaTime;
            }
            // The job is scheduled first, so the bounds are computed on the main thread while it
            // runs.
            JobHandle handle = SpinePositionRotationAtBatch(offsetsNativeArray, positionTextureNativeArray, rotationTextureNativeArray);

            bounds = SpineBounds();
            // The job must finish before Apply, because Apply uploads the texel data the job
            // writes.
            handle.Complete();

            positionTexture.Apply();
            rotationTexture.Apply();

            // The markers are recomputed each frame because bone spacing changes with the pose.
            neckStart = SpineTForBone(neckBone);
            tailStart = SpineTForBone(tailBone);
        }

        private void Draw(ScriptableRenderContext context, Camera camera) {
            if (!ready) {
                return;
            }

            if (disableRendering) {
                return;
            }
            
            if (material == null) {
                return;
            }

            int instances = bodyInstances + tailInstances + coreInstances + headInstances + chestInstances;
            if (instances <= 0) {
                return;
            }

            materialProps.SetTexture("_PositionTexture", positionTexture);
            materialProps.SetTexture("_RotationTexture", rotationTexture);
            materialProps.SetMatrix("_WorldToLocal", transform.worldToLocalMatrix);
            materialProps.SetMatrix("_LocalToWorld", transform.localToWorldMatrix);
            materialProps.SetInt("_InstanceCount", instances);
            materialProps.SetVector("_SegmentDistributions", new Vector4(neckStart, tailStart, 1, 0));
            // Counts go in the order head, chest, body, tail. Core instances appear only in
            // _InstanceCount.
            materialProps.SetVector("_PartInstanceCounts", new Vector4(headInstances, chestInstances, bodyInstances, tailInstances));
            materialProps.SetFloat("_StalkerTime", time);
            materialProps.SetFloat("_StalkerDistanceMoved", legs.distanceMoved);
            materialProps.SetInt("_Seed", seed);
            // Without an effector these two properties are not set, so the block keeps any earlier
            // value or the material default.
            if (inflateEffector) {
                materialProps.SetVector("_InflatePosition", inflateEffector.transform.position);
                materialProps.SetVector("_InflateParams", new Vector3(inflateEffector.power, inflateEffector.radius));
            }
            // Chest scale drives breathing: a local x scale of 1.05 gives 0.5, and a scale of 1 or
            // a missing chest bone gives 0.
            float breathe = chestBone == null ? 0 : (chestBone.localScale.x - 1) * 10;
            materialProps.SetFloat("_Breathe", breathe);

            // With the default counts there are 48 instances, giving 2304 triangles, or 6912
            // vertices.
            int count = 48 * instances;
            Graphics.DrawProcedural(material, bounds, MeshTopology.Triangles, count * 3, 1, camera, materialProps, ShadowCastingMode.TwoSided);
        }

        #endregion

        #region Rig

        void RigEnable() {
            animator = GetComponent<Animator>();
            if (rigLookEffector != null) {
                initialRigLookEffectorPosition = rigLookEffector.localPosition;
            }
        }

        void RigUpdate() {
            RigLookUpdate();

            // Outside freeze, the idle and keyframe rig weights sum to 1. Freezing zeroes the idle
            // and hip rigs but leaves the keyframe rig at 1 minus the blend.
            float idleAmount = proceduralAnimationBlend;
            float hipDepth = 1;
            if (freeze) {
                idleAmount = 0;
                hipDepth = 0;
            }
            
            if (idleMovementRig != null) {
                idleMovementRig.weight = idleAmount;
            }
            if (keyframeControlRig != null) {
                keyframeControlRig.weight = (1 - proceduralAnimationBlend);
            }

            if (hipRigs != null && hipRigs.Length > 0) {
                for (int i = 0; i < hipRigs.Length; i++) {
                    hipRigs[i].weight = hipDepth;    
                }
            }
        }

        void RigLookUpdate() {
            if (rigLookEffector == null) {
                return;
            }

            isLooking = lookAt != null && lookAt.activeSelf;

            if (isLooking) {
                rigLookEffector.position = lookAt.transform.position;
            }
            else {
                // The reset happens only in play mode, so in the editor an untargeted effector
                // stays wherever it was left.
                if (Application.isPlaying) {
                    rigLookEffector.localPosition = initialRigLookEffectorPosition;
                }
            }
        }

        #endregion

        #region Spine

        /// <summary>
        /// The arrays are sized once here from the bone count, so that count must stay the same
        /// while enabled.
        /// </summary>
        void SpineEnable() {
            int spineBonesLength = spineBones.Length;
            spinePositions = new float4[spineBonesLength + 2];
            spineUpPositions = new float4[spineBonesLength + 2];
            // One length per gap between bones. The end padding and length sums assume at least
            // two bones.
            spineLengths = new float[spineBonesLength - 1];
            spinePositionsNativeArray = new NativeArray<float4>(spinePositions, Allocator.Persistent);
            spineUpPositionsNativeArray = new NativeArray<float4>(spineUpPositions, Allocator.Persistent);
            spineLengthsNativeArray = new NativeArray<float>(spineLengths, Allocator.Persistent);

            // Filled at once, so the arrays hold a real pose before the first draw.
            UpdatePositionsFromBones();
        }

        void SpineDisable() {
            spinePositionsNativeArray.Dispose();
            spineUpPositionsNativeArray.Dispose();
            spineLengthsNativeArray.Dispose();
            buildTransformsJobHandle.Complete();
        }

        void SpineUpdate() {
            UpdatePositionsFromBones();
        }

        private void UpdatePositionsFromBones() {
            for (int i = 0; i < spineBones.Length; i++) {
                // Bone i goes to slot i+1. Its up point is one world unit along the bone's up
                // axis, converted to local space.
                spinePositions[i + 1] = new float4(transform.InverseTransformPoint(spineBones[i].position), spineBones[i].localScale.x);
                spineUpPositions[i + 1] = new float4(transform.InverseTransformPoint(spineBones[i].position + spineBones[i].up), 0);
            }

            // v is the bone count. Each end slot mirrors its neighbour, e.g. bones at x=1 and x=3
            // give a start point at x=-1, so the first and last bones get curve segments.
            int v = spinePositions.Length - 2;
            spinePositions[0] = spinePositions[1] - (spinePositions[2] - spinePositions[1]);
            spineUpPositions[0] = spineUpPositions[1] - (spineUpPositions[2] - spineUpPositions[1]);
            spinePositions[v + 1] = spinePositions[v] - (spinePositions[v - 1] - spinePositions[v]);
            spineUpPositions[v + 1] = spineUpPositions[v] - (spineUpPositions[v - 1] - spineUpPositions[v]);

            spineLength = 0;
            // Lengths are measured only between real bones (slots 1..v), not to the mirrored ends.
            for (int i = 0; i < v - 1; i++) {
                spineLengths[i] = math.distance(spinePositions[i + 1].xyz, spinePositions[i + 2].xyz);
                spineLength += spineLengths[i];
            }

            spinePositionsNativeArray.CopyFrom(spinePositions);
            spineUpPositionsNativeArray.CopyFrom(spineUpPositions);
            spineLengthsNativeArray.CopyFrom(spineLengths);
        }

        /// <summary>
        /// World-space box around the real bone positions, used as the draw bounds.
        /// </summary>
        public Bounds SpineBounds() {
            Bounds bounds = new Bounds();
            for (var i = 0; i < spineBones.Length; i++) {
                bounds.Encapsulate(transform.TransformPoint(spinePositions[i + 1].xyz));
            }

            return bounds;
        }

        /// <summary>
        /// Returns the bone's arc-length fraction. With gaps of 2 and 1, the first bone gives 0,
        /// the middle 2/3 and the last 1, and a bone not in the list gives -1.
        /// </summary>
        public float SpineTForBone(Transform transform) {
            var index = ArrayExtensions.IndexOf(spineBones, transform);
            if (index < 0) {
                return -1;
            }

            float t = 0;
            for (int i = 0; i < index; i++) {
                t += spineLengths[i];
            }

            return t / spineLength;
        }

        /// <summary>
        /// Loads the job with the current native arrays and schedules one Execute per offset, in
        /// batches of 32. The caller must complete the returned handle before reading the outputs,
        /// and the handle is also kept so disabling can complete it.
        /// </summary>
        public JobHandle SpinePositionRotationAtBatch(NativeArray<float> offsets, NativeArray<float4> positions, NativeArray<float4> rotations) {
            buildTransformsJob.spinePositions = spinePositionsNativeArray;
            buildTransformsJob.spineUpPositions = spineUpPositionsNativeArray;
            buildTransformsJob.spineLengths = spineLengthsNativeArray;
            buildTransformsJob.spineLength = spineLength;
            buildTransformsJob.offsets = offsets;
            buildTransformsJob.positions = positions;
            buildTransformsJob.rotations = rotations;
            
            buildTransformsJobHandle = buildTransformsJob.Schedule(offsets.Length, 32);
            return buildTransformsJobHandle;
        }

        /// <summary>
        /// Evaluates the spine at each offset in parallel, writing a position (w carries the
        /// interpolated scale) and a rotation quaternion as xyzw.
        /// </summary>
        [BurstCompile]
        struct BuildTransformsJob : IJobParallelFor {
            [ReadOnly]
            public NativeArray<float4> spinePositions;
            
            [ReadOnly]
            public NativeArray<float4> spineUpPositions;
            
            [ReadOnly]
            public NativeArray<float> spineLengths;
            
            [ReadOnly]
            public float spineLength;
            
            [ReadOnly]
            public NativeArray<float> offsets;
            
            [WriteOnly]
            public NativeArray<float4> positions;
            
            [WriteOnly]
            public NativeArray<float4> rotations;

            public void Execute(int index) {
                SpinePositionRotationAt(offsets[index], out var position, out var rotation, spinePositions, spineUpPositions, spineLengths, spineLength);
                positions[index] = position;
                rotations[index] = rotation.value;
            }
        }
        
        /// <summary>
        /// Forward comes from a 0.0001 finite difference along the curve. In the second half the
        /// probe steps backward so it stays within 0..1 (at t = 1 it samples 0.9999), and the
        /// dtFlip factor keeps forward pointing toward the first bone in both halves. Up points
        /// from the curve to the interpolated up curve.
        /// </summary>
        static void SpinePositionRotationAt(
            float t,
            out float4 position,
            out quaternion rotation,
            NativeArray<float4> spinePositions,
            NativeArray<float4> spineUpPositions,
            NativeArray<float> spineLengths,
            float spineLength) {
            var spine = CatmullRom(t, spinePositions, spineLengths, spineLength);
            float dtFlip = t < 0.5 ? 1 : -1;
            var forwardPoint = CatmullRom(t + 0.0001f * dtFlip, spinePositions, spineLengths, spineLength);
            float3 forward = math.normalize(spine.xyz - forwardPoint.xyz) * dtFlip;
            // The up curve is split by the spine's lengths, so both curves use the same segment
            // and fraction for a given t.
            var upPoint = CatmullRom(t, spineUpPositions, spineLengths, spineLength);
            float3 up = math.normalize(upPoint.xyz - spine.xyz);
            position = spine;
            rotation = quaternion.LookRotation(forward, up);
        }

        /// <summary>
        /// Finds the segment whose share of the total length contains t, and the fraction within
        /// it. Example: gaps 2 and 1 put segment ends at 2/3 and 1, so t = 0.8 overflows the first
        /// (1.2), lands in the second at 0.4 and uses points 1 to 4. A t past the end keeps the
        /// last segment with a fraction above 1.
        /// </summary>
        static float4 CatmullRom(
            float t,
            NativeArray<float4> spinePositions,
            NativeArray<float> spineLengths,
            float spineLength) {
            int count = spinePositions.Length - 3;

            int i = 0;
            var t0 = 0f;
            var lengthSize = 0f;
            for (int j = 0; j < count; j++) {
                var l = t0;
                t0 += spineLengths[j] / spineLength;
                lengthSize = math.unlerp(l, t0, t);
                i = j;
                if (lengthSize <= 1.0) {
                    break;
                }
            }

            float4 p0 = spinePositions[i];
            var p1 = spinePositions[i + 1];
            var p2 = spinePositions[i + 2];
            var p3 = spinePositions[i + 3];
            return CatmullRomSegment(p0, p1, p2, p3, lengthSize);
        }

        /// <summary>
        /// Centripetal Catmull-Rom: knot gaps come from GetT, and the 0..1 fraction is mapped onto
        /// the p1..p2 knot interval, so 0 returns p1 and 1 returns p2. Because w is included, scale
        /// differences also widen the gaps. Coincident neighbouring points make a gap zero and
        /// divide by it.
        /// </summary>
        static float4 CatmullRomSegment(float4 p0, float4 p1, float4 p2, float4 p3, float t) {
            var a = 0f;
            var b = GetT(a, p0, p1);
            var c = GetT(b, p1, p2);
            var e = GetT(c, p2, p3);
            t = math.lerp(b, c, t);
            float4 A1 = (b - t) / (b - a) * p0 + (t - a) / (b - a) * p1;
            float4 A2 = (c - t) / (c - b) * p1 + (t - b) / (c - b) * p2;
            float4 A3 = (e - t) / (e - c) * p2 + (t - c) / (e - c) * p3;
            float4 B1 = (c - t) / (c - a) * A1 + (t - a) / (c - a) * A2;
            float4 B2 = (e - t) / (e - b) * A2 + (t - b) / (e - b) * A3;
            return (c - t) / (c - b) * B1 + (t - b) / (c - b) * B2;
        }

        /// <summary>
        /// With alpha 0.5 the exponent on the squared distance is 0.25, so points 4 apart give a
        /// knot step of 2.
        /// </summary>
        static float GetT(float t, float4 p0, float4 p1) {
            float alpha = .5f;
            var temp = p1 - p0;
            return math.pow(math.dot(temp, temp), alpha * .5f) + t;
        }

        /// <summary>
        /// Shows the control points shading from red at the start to blue at the end, including the
        /// mirrored ends, and the last sampled curve as a green line, all placed through the
        /// local-to-world matrix.
        /// </summary>
        private void OnDrawGizmos() {
            if (spinePositions == null) {
                return;
            }

            Gizmos.matrix = transform.localToWorldMatrix;
            for (var i = 0; i < spinePositions.Length; i++) {
                Gizmos.color = Color.Lerp(Color.red, Color.blue, i / (float)(spinePositions.Length - 1));
                Gizmos.DrawWireSphere(spinePositions[i].xyz, 0.2f);
            }

            Gizmos.color = Color.green;
            for (int i = 1; i < positionTextureNativeArray.Length; i++) {
                Gizmos.DrawLine(positionTextureNativeArray[i - 1].xyz, positionTextureNativeArray[i].xyz);
            }
        }

        #endregion

        /// <summary>
        /// ready checks the bones again as well as setup, so emptying spineBones after enable stops
        /// updates and drawing.
        /// </summary>
        private bool isValid => spineBones != null && spineBones.Length > 0;

        public bool ready => started && isValid;

        void OnEnable() {
            // started records whether setup ran, so OnDisable releases only what OnEnable
            // allocated.
            started = isValid;
            if (!started) {
                return;
            }

            legs = GetComponentInChildren<StalkerLegs2>();
            inflateEffector = GetComponentInChildren<StalkerInflateEffector>();
            
            RigEnable();
            SpineEnable();
            RendererEnable();
        }

        void OnDisable() {
            if (!started) {
                return;
            }

            SpineDisable();
            RendererDisable();
        }

        private void FixedUpdate() {
            
            if (!ready) {
                return;
            }
            RigUpdate();
        }

        /// <summary>
        /// Runs after animation and rigging have posed the bones for the frame, then refreshes the
        /// curve textures.
        /// </summary>
        private void LateUpdate() {
            if (!ready) {
                return;
            }
            SpineUpdate();
            RendererUpdate();
        }

        /// <summary>
        /// Switches the effects to the frozen look: the freeze effect plays, body particles stop,
        /// leg effects and the blue light hide, and the red light shows.
        /// </summary>
        public override void Freeze() {
            base.Freeze();
            
            Debug.Log("override");
            
            if (freezeVFX && !freezeVFX.isPlaying) {
                freezeVFX.Play();
            }

            if (bodyFX) {
                bodyFX.Stop();
            }

            if (legVFX) {
                legVFX.SetActive(false);
            }
            
            if (blueLight) {
                blueLight.SetActive(false);
            }

            if (redLight) {
                redLight.SetActive(true);
            }
        }
        
        /// <summary>
        /// Reverses each change made by Freeze. The isPlaying check keeps an already running body
        /// effect from restarting.
        /// </summary>
        public override void UnFreeze() {
            base.UnFreeze();

            if (freezeVFX) {
                freezeVFX.Stop();
            }

            if (bodyFX && !bodyFX.isPlaying) {
                bodyFX.Play();
            }

            if (legVFX) {
                legVFX.SetActive(true);
            }
            
            if (blueLight) {
                blueLight.SetActive(true);
            }

            if (redLight) {
                redLight.SetActive(false);
            }
        }
    }
}
