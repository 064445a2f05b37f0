/*
 * Animates and draws a procedurally generated rolling drone. Each frame, LateUpdate reads the
 * externally set velocity and angular velocity and eases a look rotation toward a target plus a
 * random look-about offset. From these it tilts the root, rolls and squashes the shell, computes a
 * noise bounce and tints the core and lights. Draw, wrapped in a CameraDrawCallback created in
 * OnEnable, reads that per-frame state (shell and eye transforms, turbulence, bounds). It pushes
 * the state into a MaterialPropertyBlock and issues two procedural draws, one for the body and one
 * for the eye edge, so LateUpdate's results feed the next draws.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using Math = Unity.Mathematics.math;
using Quaternion = UnityEngine.Quaternion;
using Random = Unity.Mathematics.Random;
using Transform = UnityEngine.Transform;
using UnityEngine.UI;

namespace Brivatia
{
    [ExecuteAlways]
    public class DroneRenderer : MonoBehaviour
    {
        [Header("Geometry")]
        public float size = 1f;
        [Range(1, 6)] public int subdivisions = 2;
        [Range(0.001f, 0.999f)] public float inset = 0.5f;
        [Min(0.001f)] public float extrude = 0.5f;

        [Header("Eye")]
        [Tooltip("Angle of the eye opening, width and height")]
        public Vector2 eyeSize = Vector2.one * 90;

        [Header("Shading")] public Color outerColor = new Color(0.13f, 0.13f, 0.13f);
        [ColorUsage(false, true)]
        public Color glowColor = Color.white;
        [Min(0f)]
        public float glowBrightness = 1f;
        public float coreGlowMultiplier = 1.3f;
        public float eyeLightGlowMultiplier = 0.8f;
        public float bodyLightGlowMultiplier = 0.3f;

        public bool innerGlow = true;

        public float seamGlowWeight = 0.03f;
        public float creviceGlowWeight = 0.02f;
        public float edgeGlowTopWeight = 0.02f;
        public float edgeGlowBottomWeight = 0.02f;
        public float edgeGlowSideWeight = 0.02f;
        public float edgeGlowFaceWeight = 0.02f;

        public float eyeBorder = 0.015f;

        [Header("Movement")]
        [Tooltip("When rolling fast, squash into a disc")]
        public Vector3 squashScale = new Vector3(0.4074334f, 1.14240f, 1.14240f);
        public float squashSpeed = 3f;
        [Tooltip("Jitter up and down by this amount when rolling fast")]
        public float turbulenceScale = 0.05f;

        [Tooltip("Delay range between each move in seconds")]
        [Min(0)]
        public Vector2 lookAboutDelayRange = new Vector2(0.5f, 2.5f);
        [Tooltip("Field of view yaw variation in degrees")]
        public float lookAboutYaw = 15f;
        [Tooltip("Field of view pitch variation in degrees")]
        public float lookAboutPitch = 7.5f;

        public Material material;
        public Material eyeEdgeMaterial;

        public Transform shell;
        public Transform geoRotation;
        public Transform mirrorRotation;
        public Transform eyeOrientation;

        public MeshRenderer core;
        public Light bodyLight;
        public Light eyeLight;

        public bool flatEdge = false;
        public bool clip;
        public DroneEyeShape eyeShape;

        public bool alignWithRollDirection = false;
        public bool fixStaticDroneLookDirectionDrift = false;

        [Header("Look")]
        [Tooltip("Looks parent forward by default")]
        public Transform lookTarget;
        public bool lookAboutEnabled;

        RNG32 rng = new RNG32(0);

        MaterialPropertyBlock materialProps;
        Bounds bounds;

        float lastFlat;

        Vector3 moved;
        Vector3 lastPosition = Vector3.zero;

        Vector3 direction;
        float speed;
        Vector3 lookDirection;
        float forwardGate;
        float turbulence;
        float eyeRotation;

        MaterialPropertyBlock coreMaterialProperties;
        CameraDrawCallback drawCallback;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float communicationBrightnessModifier { get; set; }


        Vector4[] eyeCoords = new Vector4[8];
        int eyeSides = 4;

        quaternion easedLookAtRotation = quaternion.identity;
        quaternion lookAboutRotation = quaternion.identity;
        quaternion easedLookAboutRotation = quaternion.identity;
        float lookAboutTime;

        /// <summary>
        /// Drawing and animation are skipped unless the main material and all four transforms are
        /// assigned; eyeEdgeMaterial, core and the lights are not checked here.
        /// </summary>
        bool isValid => material != null &&
                        shell != null &&
                        geoRotation != null &&
                        mirrorRotation != null &&
                        eyeOrientation != null;

        /// <summary>
        /// World-space size uses the largest axis of lossyScale, so non-uniform scaling takes the
        /// biggest factor.
        /// </summary>
        float absoluteSize => size * Math.cmax(transform.lossyScale);
        /// <summary>
        /// communicationBrightnessModifier multiplies every glow output, so a value of 0 blacks out
        /// the core, lights and shader glow together.
        /// </summary>
        Color evalGlowColor => glowColor * glowBrightness * communicationBrightnessModifier;

        void OnValidate()
        {
            // With flatEdge on, inset and extrude are kept equal: whichever one differs from
            // lastFlat was just edited and is copied to the other. After the first branch, extrude
            // already equals lastFlat, so the second branch is skipped.
            if (flatEdge)
            {
                if (inset != lastFlat)
                {
                    extrude = inset;
                    lastFlat = inset;
                }

                if (extrude != lastFlat)
                {
                    inset = extrude;
                    lastFlat = extrude;
                }
            }
        }

        void OnEnable()
        {
            materialProps = new MaterialPropertyBlock();
            // Any earlier callback is stopped first so that re-enabling does not leave two
            // callbacks bound to Draw.
            drawCallback?.Stop();
            drawCallback =
                new CameraDrawCallback(gameObject,
                    (c, cam) => Draw(c, cam));
            forwardGate = 0;
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
            // Resetting the modifier to 1 gives full glow until some other code lowers it.
            communicationBrightnessModifier = 1f;
            coreMaterialProperties = new MaterialPropertyBlock();
        }

        void OnDisable()
        {
            drawCallback.Stop();
        }

        void LateUpdate()
        {
            if (isValid == false) { return; }

            shell.transform.localPosition = Vector3.up * size * 1.333f;
            // Cube side is twice the shell's diagonal plus the extrusion. For example,
            // absoluteSize 1 and extrude 0.5 give (1.732 + 0.5) * 2 ≈ 4.46.
            bounds = new Bounds(shell.transform.position,
                Vector3.one * ((Vector3.one * absoluteSize).magnitude +
                               (absoluteSize * extrude)) * 2f);

            // moved is this frame's world displacement and drives the roll angle; lastPosition
            // starts at the origin, so the first frame measures from there.
            moved = transform.position - lastPosition;
            lastPosition = transform.position;
            // direction becomes a zero vector when velocity is near zero, which makes the roll
            // axis zero as well.
            direction = velocity.normalized;
            speed = velocity.magnitude;
            
            var lookAt = LookAtRotation();
            var lookAbout = LookAboutRotation();
            var lookAtAbout = math.mul(lookAt, lookAbout);
            // lookDirection must be set before AnimateRoll, which uses it to orient the shell and
            // the eye.
            lookDirection = math.mul(lookAtAbout, Vector3.forward);
            
            AnimateTilt();
            AnimateRoll();
            AnimateTurbulence();
            var squashRatio = Squash();
            // Squash runs after the roll because it compares against the shell's freshly updated
            // right axis.
            shell.transform.localScale = Vector3.Lerp(Vector3.one, squashScale, squashRatio);

            UpdateLights();
        }

        private float Squash()
        {
            // Ramp from 0 at half squashSpeed to 1 at squashSpeed. With squashSpeed 3, a speed of
            // 1.5 gives 0, 2.25 gives 0.5, and 3 or more gives 1.
            var squashSpeed = math.saturate(math.unlerp(
                this.squashSpeed * 0.5f,
                this.squashSpeed,
                speed));
            // True when the shell's right axis lies within about 26 degrees (|cos| > 0.9) of the
            // horizontal rolling axis, i.e. the disc is edge-on to the motion.
            var forwardRight = Mathf.Abs(Vector3.Dot(
                Vector3.Cross(direction, Vector3.up).normalized,
                shell.transform.right)) > 0.9f;
            // The gate opens slowly (rate 1) and closes fast (rate 5), so squashing fades out
            // quickly once the shell turns away.
            SmoothFollow(ref forwardGate, forwardRight ? 1 : 0, forwardRight ? 1 : 5);
            return squashSpeed * forwardGate;
        }

        private void SmoothFollow(ref float current, float target, float speed)
        {
            // Frame-rate dependent exponential approach; a frame long enough that speed *
            // deltaTime reaches 1 snaps straight to the target.
            var t = Mathf.Clamp(speed * Time.deltaTime, 0, 1);
            current = math.lerp(current, target, t);
        }

        private void UpdateLights()
        {
            if (core != null)
            {
                // Clearing and then re-reading the renderer's block keeps whatever other
                // properties it already carries while replacing the emissive colour.
                coreMaterialProperties.Clear();
                core.GetPropertyBlock(coreMaterialProperties);
                coreMaterialProperties.SetColor("_EmissiveColor",
                    evalGlowColor * coreGlowMultiplier);
                core.SetPropertyBlock(coreMaterialProperties);
            }

            if (bodyLight != null)
            {
                bodyLight.color = evalGlowColor * bodyLightGlowMultiplier;
            }

            if (eyeLight != null)
            {
                eyeLight.color = evalGlowColor * eyeLightGlowMultiplier;
            }
        }
        
        private quaternion LookAtRotation()
        {
            quaternion ltw = quaternion.identity;
            var up = Vector3.up;

            // Only activeSelf is tested, so a target whose parent is inactive is still followed.
            if (lookTarget != null && lookTarget.gameObject.activeSelf)
            {
                // The target direction is converted into parent space before easing, so the eased
                // rotation stays relative to the parent and does not lag when the parent turns.
                // With no target it eases to identity, i.e. the parent's forward.
                ltw = Quaternion.Inverse(transform.parent ? transform.parent.rotation : Quaternion.identity) * (Quaternion)quaternion.LookRotation(
                    math.normalize(lookTarget.position - shell.transform.position), up);
            }

            var rotationSpeed = 10f;
            // At 60 fps this slerps about 17 % of the remaining angle per frame.
            var rotationTime = math.clamp(rotationSpeed * Time.deltaTime, 0f, 1f);
            easedLookAtRotation = math.slerp(easedLookAtRotation, ltw, rotationTime);
            
            Quaternion parent = Quaternion.identity;
            if (transform.parent)
            {
                parent = transform.parent.rotation;
            }

            return parent * easedLookAtRotation;
        }

        private quaternion LookAboutRotation()
        {
            if (lookAboutEnabled) {
                lookAboutTime -= Time.deltaTime;
                // When the timer expires, a new delay is drawn from the range and a new offset of
                // up to half the yaw and pitch each way, e.g. ±7.5 degrees for a yaw of 15.
                if (lookAboutTime < 0)
                {
                    lookAboutTime = rng.GenFloat(lookAboutDelayRange.x, lookAboutDelayRange.y);
                    var xOff = lookAboutYaw * rng.GenFloat(-0.5f, 0.5f);
                    var yOff = lookAboutPitch * rng.GenFloat(-0.5f, 0.5f);

                    lookAboutRotation = quaternion.Euler(math.radians(yOff), math.radians(xOff), 0f);
                }
            }
            else
            {
                // Disabling look-about eases the offset back to zero instead of snapping.
                lookAboutRotation = quaternion.identity;
            }

            var rotationSpeed = 15f;
            var rotationTime = Mathf.Clamp(rotationSpeed * Time.deltaTime, 0f, 1f);
            easedLookAboutRotation = math.slerp(easedLookAboutRotation, lookAboutRotation, rotationTime);
            return easedLookAboutRotation;
        }

        private void AnimateTilt()
        {
            // The tilt vector is perpendicular to both spin and travel direction; it leans the
            // root's up axis by a fifth of its length.
            var tilt = Vector3.Cross(angularVelocity, direction);
            var a = transform.up;
            var b = (Vector3.up + tilt * 0.2f).normalized;

            // The from-to rotation sets up directly to the target each frame, so the tilt does not
            // accumulate.
            transform.rotation = Quaternion.FromToRotation(a, b) * transform.rotation;
        }

        private void AnimateRoll()
        {
            var axis = Vector3.Cross(transform.up, direction).normalized;
            // Angle in degrees for rolling a radius of 2 * absoluteSize. Example: absoluteSize 1
            // and 0.1 units moved give 0.1 / 0.0349 ≈ 2.86 degrees.
            var angle = moved.magnitude / (absoluteSize * Mathf.Deg2Rad * 2f);
            shell.transform.Rotate(axis, angle, Space.World);

            var prev = shell.transform.right;
            // Sign picks whichever direction of the roll axis is nearer the current right axis, so
            // the shell never swings through half a turn.
            var next = axis * Mathf.Sign(Vector3.Dot(axis, prev));

            var forwardMoved =
                Mathf.Abs(Vector3.Dot(moved, lookDirection)) / (absoluteSize * Mathf.Deg2Rad * 2f);
            // The shell's right axis turns toward the roll axis only in proportion to motion along
            // the look direction, 0.004 per degree-equivalent, saturated at 1.
            var forwardRoll = 0.004f * forwardMoved;

            var axisLerped = Vector3.Slerp(prev, next, Math.saturate(forwardRoll));

            if (!alignWithRollDirection)
            {
                // Double cross product removes the lookDirection component, keeping the right axis
                // perpendicular to where the drone looks.
                axis = Vector3.Cross(lookDirection, axisLerped);
                axis = Vector3.Cross(axis.normalized, lookDirection);
                axisLerped = axis.normalized;
            }
            
            if (fixStaticDroneLookDirectionDrift)
            {
                // Same projection against the root's up axis, keeping the right axis horizontal.
                axis = Vector3.Cross(transform.up, axisLerped);
                axis = Vector3.Cross(axis.normalized, transform.up);
                axisLerped = axis.normalized;
            }

            shell.transform.rotation =
                Quaternion.FromToRotation(prev, axisLerped) *
                shell.transform.rotation;


            // The eye faces along the shell's right axis with lookDirection as up, then a fixed
            // Euler offset turns it into the eye's local frame.
            eyeOrientation.rotation =
                Quaternion.LookRotation(shell.transform.right, lookDirection) *
                Quaternion.Euler(-90, 90, 0);
        }

        private void AnimateTurbulence()
        {
            var noiseScale = 2f;
            // Perlin noise sampled over world XZ, roughly 0 to 1, so the offset lifts the shell
            // and never lowers it.
            var noise = Mathf.PerlinNoise(transform.position.x * noiseScale, transform.position.z * noiseScale);

            // Unlike Squash, this ramp starts at zero speed.
            var squashSpeed = math.saturate(math.unlerp(
                0, this.squashSpeed, speed));
            turbulence = noise * turbulenceScale * squashSpeed;
        }

        private void Draw(ScriptableRenderContext context, Camera camera)
        {
            if (isValid == false) { return; }

            const float tau = Mathf.PI * 2f;

            var panels = 4;
            var edges = 6;
            var tris = 10;
            // Per mirrored panel: 6 edges × subdivisions × 10 triangles. With subdivisions 2, that
            // is 120 per panel, 480 in total, and 1440 vertices drawn.
            var verts = edges * subdivisions * tris;
            var totalVerts = panels * verts;

            // The turbulence lift is applied in world space after the shell's local-to-world
            // transform; this matrix is sent as _LocalToWorld and its inverse as _WorldToLocal.
            var worldToObject = Matrix4x4.Translate(Vector3.up * turbulence) *
                                shell.transform.localToWorldMatrix;
            var objectToWorld = worldToObject.inverse;
            // An eyeShape outside these cases keeps the previous side count and rotation.
            switch (eyeShape)
            {
                case DroneEyeShape.Diamond:
                    eyeSides = 4;
                    eyeRotation = 0;
                    break;
                case DroneEyeShape.Square:
                    eyeSides = 4;
                    eyeRotation = 45;
                    break;
                case DroneEyeShape.Triangle:
                    eyeSides = 3;
                    eyeRotation = 60;
                    break;
            }

            for (int i = 0; i < 8; i++)
            {
                // Vertices start at a quarter turn plus eyeRotation and step by a full turn /
                // eyeSides. All eight slots are filled, so entries past eyeSides repeat around the
                // polygon; only eyeSides of them are reported as used.
                var angle = tau * ((float)i / eyeSides) + (tau / 4) +
                            math.radians(eyeRotation);
                eyeCoords[i] = new Vector4(
                    math.cos(angle) * math.radians(eyeSize.x / 2f),
                    math.sin(angle) * math.radians(eyeSize.y / 2f),
                    0, 0);
            }

            materialProps.SetMatrix("_LocalToWorld", worldToObject);
            materialProps.SetMatrix("_WorldToLocal", objectToWorld);
            materialProps.SetMatrix("_GeoRotation",
                Matrix4x4.Rotate(geoRotation.localRotation));
            materialProps.SetInt("_Subdivisions", subdivisions);
            materialProps.SetInt("_InstanceTriangleCount", tris);
            materialProps.SetInt("_ModelTriangleCount", verts);
            materialProps.SetInt("_MirrorCount", panels);
            materialProps.SetVector("_MirrorPlane",
                mirrorRotation.localRotation * Vector3.up);
            materialProps.SetFloat("_Size", size);
            // Inset is a fraction of one subdivision's width, so increasing subdivisions shrinks
            // the absolute inset.
            materialProps.SetFloat("_Inset", (size / subdivisions) * inset);
            materialProps.SetFloat("_Extrude", extrude * size);
            materialProps.SetInt("_Clip", clip ? 1 : 0);
            materialProps.SetMatrix("_EyeMatrix", eyeOrientation.worldToLocalMatrix);
            materialProps.SetVectorArray("_EyeCoords", eyeCoords);
            materialProps.SetInt("_EyeCoordsCount", eyeSides);
            materialProps.SetColor("_CommunicationColor", evalGlowColor);
            materialProps.SetFloat("_SeamGlowWeight", seamGlowWeight);
            materialProps.SetFloat("_CreviceGlowWeight", creviceGlowWeight);
            materialProps.SetFloat("_EdgeGlowTopWeight", edgeGlowTopWeight);
            materialProps.SetFloat("_EdgeGlowBottomWeight", edgeGlowBottomWeight);
            materialProps.SetFloat("_EdgeGlowSideWeight", edgeGlowSideWeight);
            materialProps.SetFloat("_EdgeGlowFaceWeight", edgeGlowFaceWeight);
            materialProps.SetColor("_OuterColor", outerColor);
            materialProps.SetInt("_InnerGlow", innerGlow ? 1 : 0);
            materialProps.SetFloat("_EyeBorder", eyeBorder);

            // A single instance with no vertex buffer: the shader receives only vertex IDs plus
            // the properties above. The draw targets just this camera.
            Graphics.DrawProcedural(material, bounds, MeshTopology.Triangles,
                totalVerts * 3, 1, camera, materialProps, ShadowCastingMode.TwoSided, true);

            // The eye edge uses three vertices per eye side, shares the body's property block and
            // casts no shadows.
            totalVerts = eyeSides;
            Graphics.DrawProcedural(eyeEdgeMaterial, bounds, MeshTopology.Triangles,
                totalVerts * 3, 1, camera, materialProps, ShadowCastingMode.Off, false);
        }

        void OnDrawGizmos()
        {
        }
    }
}
