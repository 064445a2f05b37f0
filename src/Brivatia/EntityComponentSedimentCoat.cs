/*
 * Tracks how much of a character is coated in sediment as two fractions, one rising from the feet
 * and one falling from the head, and drives materials, a particle mask, dripping and locomotion
 * from them. Each OnUpdate snapshots the previous fractions, decays them, raises them from a
 * puddle query and from sticky shapes, then writes shader floats, dispatches a compute mask, turns
 * any loss into puddle sediment and sets a speed multiplier. Footsteps from the owner's detector
 * drop sediment in proportion to the feet-up fraction. The GPU mask is read back asynchronously
 * and becomes the particle shape texture, so mask setup and release are tied to owner
 * initialisation and destruction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Mathematics;
using Unity.Collections;
using Brivatia;
using UnityEngine.Experimental.Rendering;
using UnityEngine.VFX;
using UnityEngine.Serialization;

namespace brivatia
{
    public class EntityComponentSedimentCoat : EntityComponent
    {
        public SedimentFootstepsData footstepsData;
        /// <summary>
        /// Each value maps to a square mask size through 16 &lt;&lt; ordinal, so _16 gives 16, _32
        /// gives 32 and _64 gives 64 texels per side.
        /// </summary>
        public enum TextureResolution
        {
            _16,
            _32,
            _64
        }
        [Range(0, 1)] public float _SlideDebugAmount;
        public AICleanerTarget cleanerTarget;

        [field: SerializeField]
        public AIGroupControlCleanerDrones footstepGroupControlData { get; set; }

        /// <summary>
        /// The SedimentAmount setter only stores into _SlideDebugAmount, so this leaves the two
        /// coat fractions untouched.
        /// </summary>
        protected override void DoValidate()
        {
            SedimentAmount = _SlideDebugAmount;
        }

        [Space]
        private float timer;
        public float timeToBecomeSaturatedInSedimentInZone = 2;
        /// <summary>
        /// Used as a per-update step of elapsed / this value, so with the default 4 a full coat is
        /// cleared in about four seconds inside the clean zone.
        /// </summary>
        public float timeToBecomeCleanFromSedimentInZone = 4;
        private float frozenTimer = 0;

        public eCoatState currentCoatState;
        
        #region Liquid Sediment
        private float characterHeight                 => owner.unityCharacterController.height;
        /// <summary>
        /// Falls back to the feet position when the owner has no CharacterController.
        /// </summary>
        private Vector3 topOfHeadPosition             => OwnerPositionTracker.position + Vector3.up * (owner.unityCharacterController ? owner.unityCharacterController.height : 0);
        private Vector3 bottomOfFeetPosition          => OwnerPositionTracker.position;
        /// <summary>
        /// Cleared at the start of every OnUpdate and set again by the puddle query or the sticky
        /// zone check, so it describes the current update only.
        /// </summary>
        public bool IsInSediment { get; private set; }
        private StateDrivenCharacterBase stateDrivenCharacterBase;
        private bool hadSedimentLastFrame;

        [Header("Sediment Puddle Detection")]
        public Brivatia.SedimentPuddleQueryVolume sedimentPuddleQueryVolume;


        [Header("Liquid Sediment Sticking")]
        [Tooltip("The offset to apply from the surface of a puddle when deciding how far up the body to apply the liquid sediment. This is necessary because the visuals of liquid sediment rise above the puddle surface")]
        public float verticalSplashOffset = 0.5f;

        [Header("Liquid Sediment Dripping Away")]
        [Tooltip("The amount of time it takes for sediment to fully drip away from a character completely coated in sediment")]
        public float timeToDripAway = 30f;
        [Tooltip("The amount of time it takes for sediment to fully drip away from a character completely coated in sediment when they are moving")]
        public float timeToDripAwayWhenMoving = 5f;
        [Tooltip("The 'amount', or volume, of liquid sediment contained in the full coat. This will affect how much sediment drips away into puddles.")]
        [Min(0)]
        public float absoluteAmountOfSedimentInFullCoat = 0.25f;

        [Header("Footsteps")]
        [Min(0)]
        public float sedimentAmountDroppedPerFootstep = 0.5f;
        [Min(0)]
        [Tooltip("How far around the footstep impact position should sediment be dropped?")]
        public float footstepDropRadius = 0.25f;
        private List<SedimentFootstepInstance> footstepInstances = new List<SedimentFootstepInstance>();
        
        private float timeSinceFootstepDropped = -1f;
        #endregion
        #region Sediment Coat
        [HeaderAttribute("VFX masking")]
        public TextureResolution vfxMaskresolution = TextureResolution._16;
        public ParticleSystem coatParticleSystem;
        [SerializeField] private ComputeShader vfxMaskCS;
        #endregion
        #region Locomotion
        [Header("Locomotion Changes")]
        [Range(0f, 1f)]
        public float speedMultiplierWhenCoated = 0.75f;
        [Range(0f, 1f)]
        [Tooltip("The speed multiplier will be applied when the character is coated more than this amount")]
        public float speedMultiplierCoatThreshold = 0.25f;
        #endregion

        #region Fields/properties
        
        [Header("Puddle Raycast Check")]
        [Tooltip("When using the puddle query to apply sediment, which layers should a raycast use to ensure there is nothing between the character and the node?")]
        public LayerMask puddleRaycastLayers;
        
        private SkinnedMeshRenderer[] meshRenderers;
        private SubmeshAnimationController submeshAnimationController;
        private EntityComponentFootstepDetector footstepDetector;
        /// <summary>
        /// Feet-up fraction, raised by puddles and by shapes that contain the feet; 0 is clean, 1
        /// fully coated.
        /// </summary>
        private float sedimentAmountBottomUp = 0f;
        /// <summary>
        /// Head-down fraction, raised only when a sticky shape contains the head but not the feet.
        /// </summary>
        private float sedimentAmountTopDown = 0f;
        /// <summary>
        /// Snapshot taken before each update changes the fractions, so UpdateDrips can measure how
        /// much was lost this update.
        /// </summary>
        private float previousSedimentAmountBottomUp = 0f;
        private float previousSedimentAmountTopDown = 0f;

        public float SedimentAmount
        {
            // The sum is clamped, so 0.6 feet-up plus 0.7 head-down reports 1.
            get => Mathf.Clamp01(sedimentAmountBottomUp + sedimentAmountTopDown);
            private set
            {
                _SlideDebugAmount = value;
            }
        }

        /// <summary>
        /// False when there is no cleaner target.
        /// </summary>
        public bool IsSolidified => cleanerTarget && cleanerTarget.IsSolidified();

        public enum eCoatState
        {
            None,
            Solid,
            Liquid
        }
        #endregion

        #region Literal Properties

        #region VFX Mask Data
        private ComputeShader vfxMaskCSInstance;
        private RenderTexture vfxMaskRT;
        private Texture2D vfxMask;
        private int threadGroups;
        private ParticleSystem.ShapeModule shapeModule;

        private AsyncGPUReadbackRequest renderTextureRequest;
        private NativeArray<Color> vfxMaskColors;
        private ComputeBuffer indirectArgsBuffer;
        private int[] args;
        #endregion
        
        /// <summary>
        /// The same property IDs are set on the skinned mesh materials and on the mask compute
        /// shader.
        /// </summary>
        private static readonly int sedimentTransitionBottomUpId = Shader.PropertyToID("_SedimentTransitionBottomUp");
        private static readonly int sedimentTransitionTopDownId = Shader.PropertyToID("_SedimentTransitionTopDown");
        #endregion
        
        public void OnDestroySedimentCoat()
        {
            cleanerTarget.RemoveAllSediment();
        }

        /// <summary>
        /// Keeps the cleaner target enabled only while some coat remains.
        /// </summary>
        private void OnSedimentIncreased()
        {
            if (cleanerTarget)
            {
                cleanerTarget.SetEnabled(SedimentAmount > 0);
            }
        }

        /// <summary>
        /// Resolves collaborators from the owner; meshRenderers is filled only for EntityAnimated
        /// owners, and the mask setup at the end returns early without a particle system or
        /// renderers.
        /// </summary>
        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);
            stateDrivenCharacterBase = owner.GetComponentInChildren<StateDrivenCharacterBase>();
            submeshAnimationController = owner.GetComponentInChildren<SubmeshAnimationController>();
            if (_owner is EntityAnimated entityAnimated)
            {
                meshRenderers = entityAnimated.SpawnedAnimatorInstance.GetComponentsInChildren<SkinnedMeshRenderer>();
            }
            footstepDetector = owner.GetEntityComponent<EntityComponentFootstepDetector>();
            if (footstepDetector)
            {
                // Removed again in OnOwnerDestroyed, so the detector does not keep calling into a
                // destroyed component.
                footstepDetector.footstepDetectedEvent += OnFootstepDetected;
            }
            
            InitializeParticleMaskTexture();
        }

        public override void OnOwnerDestroyed()
        {
            if (footstepDetector)
            {
                footstepDetector.footstepDetectedEvent -= OnFootstepDetected;
            }
            
            // Runs before the base teardown and waits on any pending GPU readback before freeing
            // the textures it reads.
            ReleaseParticleMaskTexture();
            base.OnOwnerDestroyed();
        }

        private void OnFootstepDetected(int footIndex, EntityComponentFootstepDetector.FootInfo footInfo)
        {
            if (sedimentAmountBottomUp > 0)
            {
                // The drop scales with the feet-up coat: 0.5 per step with a 0.4 coat puts 0.2
                // into puddles within footstepDropRadius of the impact.
                EnvironmentalSedimentSystem.AddSedimentToPuddle(footInfo.impactPosition, footstepDropRadius, sedimentAmountDroppedPerFootstep * sedimentAmountBottomUp);
            }
        }

        private void CachePreviousAmounts()
        {
            previousSedimentAmountBottomUp = sedimentAmountBottomUp;
            previousSedimentAmountTopDown = sedimentAmountTopDown;
        }

        /// <summary>
        /// Runs before the fractions are raised again, so inside a puddle or zone the decay is
        /// overwritten by the refill and produces no net loss.
        /// </summary>
        private void UpdateSedimentRemovalOverTime(float elapsed)
        {
            //remove coat over time
            if (ShapeManager.IsInside("clean_sediment_zone", OwnerPositionTracker.position))
            {
                sedimentAmountBottomUp = Utils.ApproachPerFrame(sedimentAmountBottomUp, 0, elapsed / timeToBecomeCleanFromSedimentInZone);
                sedimentAmountTopDown = Utils.ApproachPerFrame(sedimentAmountTopDown, 0, elapsed / timeToBecomeCleanFromSedimentInZone);
            }
            
            bool isStateDrivenCharacterBaseMoving = false;
            if (stateDrivenCharacterBase)
            {
                // Any speed intent other than idle counts as moving and selects the faster drip
                // time.
                isStateDrivenCharacterBaseMoving = stateDrivenCharacterBase.speedMode != StateDrivenCharacterBase.eSpeedIntend.eIdle;
            }

            float timeDrip = isStateDrivenCharacterBaseMoving ? timeToDripAwayWhenMoving : timeToDripAway;
            // A linear decay: moving with elapsed 0.1 and timeDrip 5 removes 0.02, taking 0.5 to
            // 0.48; the inner clamp caps a single step at a full coat.
            sedimentAmountBottomUp = Mathf.Clamp01(sedimentAmountBottomUp - Mathf.Clamp01(elapsed / timeDrip));
            sedimentAmountTopDown = Mathf.Clamp01(sedimentAmountTopDown - Mathf.Clamp01(elapsed / timeDrip));
        }

        /// <summary>
        /// Uses the query volume's latest result and acts only when it holds nodes and is more than
        /// 0.1 filled; the search range is twice the volume's vertical extent.
        /// </summary>
        private void UpdateSedimentLevelFromQuery()
        {
            if (sedimentPuddleQueryVolume)
            {
                SedimentPuddle.ShapeQueryResult result = sedimentPuddleQueryVolume.result;
                if (result.containedNodes > 0 && result.normalisedFillAmount > 0.1f)
                {
                    float searchRange = sedimentPuddleQueryVolume.encodedExtents.y * 2;
                    SedimentPuddle.ClosestNodeQueryResult closestNode = default;
                    
                    //check for closest node
                    if (EnvironmentalSedimentSystem.GetClosestPuddleNode(new SedimentPuddle.ClosestNodeQueryInput
                    {
                        filter = SedimentPuddle.ClosestNodeQueryFilter.All,
                        queryPosition = sedimentPuddleQueryVolume.transform.position,
                        queryRange = searchRange
                    }, ref closestNode))
                    {
                        // Node positions are stored in puddle-local space, so they are moved to
                        // world space before the raycast and the height comparison.
                        Vector3 closestNodeWorldPosition = closestNode.puddle.transform.TransformPoint(new float3(closestNode.nodeStaticState.localPosition));

                        //raycast to check for raycast collision before proceeding because we don't want to coat walls when near them and inside something like a func_liquid
                        //only proceed if this raycast hits nothing
                        if (!Physics.Raycast(new Ray(sedimentPuddleQueryVolume.transform.position, closestNodeWorldPosition - sedimentPuddleQueryVolume.transform.position), closestNode.distance, puddleRaycastLayers.value))
                        {
                            //apply the liquid sediment on bottomUp
                            float coatAmount = Mathf.Clamp01((closestNodeWorldPosition.y + verticalSplashOffset - OwnerPositionTracker.position.y) /Mathf.Max(searchRange, Mathf.Epsilon));
                            // Max means a puddle can only raise the coat here; lowering is left to
                            // the drip and clean steps.
                            sedimentAmountBottomUp = Mathf.Max(coatAmount, sedimentAmountBottomUp);
                            IsInSediment = true;
                        }
                    }
                }


            }
        }

        /// <summary>
        /// Fully inside a sticky shape coats everything; with only the feet inside, a ray down from
        /// the head finds the shape's top, and height 2 with a hit at 0.5 gives 1 - 0.25 = 0.75
        /// feet-up.
        /// </summary>
        private void UpdateSedimentLevelFromZone()
        {
            //check if fully in
            bool bottomInside = ShapeManager.IsInside("sticky_sediment_zone", OwnerPositionTracker.position, out ShapePrimitive bottomShape);
            bool topInside = ShapeManager.IsInside("sticky_sediment_zone", topOfHeadPosition, out ShapePrimitive topShape);

            if (bottomInside && topInside)
            {
                sedimentAmountBottomUp = 1;
            }
            else if (bottomInside)
            {
                //do a topDown raycast
                if (bottomShape.IntersectRay(new Ray(topOfHeadPosition, Vector3.down), out float distance))
                {
                    float coatAmount = 1 - Mathf.Clamp01(distance / characterHeight);
                    sedimentAmountBottomUp = Mathf.Max(coatAmount, sedimentAmountBottomUp);
                }
            }
            else if (topInside)
            {
                //do a bottomUp raycast
                if (topShape.IntersectRay(new Ray(OwnerPositionTracker.position, Vector3.up), out float distance))
                {
                    float coatAmount = 1 - Mathf.Clamp01(distance / characterHeight);
                    sedimentAmountTopDown = Mathf.Max(coatAmount, sedimentAmountTopDown);
                }
            }

            // OR-assigned so a hit from the puddle query earlier in the same update is kept.
            IsInSediment |= (topInside || bottomInside);
        }

        private void SetMaterialProperties()
        {
            SetMaterialSedimentState(sedimentAmountBottomUp, sedimentAmountTopDown);
        }

        /// <summary>
        /// Only losses count, and a rise in one fraction does not offset a fall in the other.
        /// </summary>
        private void UpdateDrips()
        {
            float diffBottomUp = sedimentAmountBottomUp - previousSedimentAmountBottomUp;
            float diffTopDown = sedimentAmountTopDown - previousSedimentAmountTopDown;

            if (diffBottomUp < 0 || diffTopDown < 0)
            {
                float amount = Mathf.Abs(Mathf.Min(diffTopDown, 0) + Mathf.Min(diffBottomUp, 0));
                // Loss is converted to puddle volume at the feet: losing 0.02 from each fraction
                // gives 0.04 × 0.25 = 0.01 within the controller radius.
                EnvironmentalSedimentSystem.AddSedimentToPuddle(bottomOfFeetPosition, owner.unityCharacterController.radius, amount * absoluteAmountOfSedimentInFullCoat);
            }
        }

        private void UpdateSpeedMultiplier()
        {
            // Only the active player's locomotion is changed, and only when the coated multiplier
            // actually slows them.
            if (WeAreTheActivePlayer && speedMultiplierWhenCoated < 1)
            {
                // Step change at the threshold: a total coat of 0.3 against 0.25 gives 0.75, while
                // 0.25 or less gives 1.
                float speedMul = SedimentAmount > speedMultiplierCoatThreshold ? speedMultiplierWhenCoated : 1;
                stateDrivenCharacterBase.sedimentCoatLocomotionSpeedMultiplier = speedMul;
            }
        }

        /// <summary>
        /// The order matters: the snapshot precedes every change so UpdateDrips sees the net change
        /// of this update, and the fractions are final before the materials, mask and speed read
        /// them.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            
            timer += elapsed;
            IsInSediment = false;
            
            CachePreviousAmounts();
            UpdateSedimentRemovalOverTime(elapsed);
            UpdateSedimentLevelFromQuery();
            UpdateSedimentLevelFromZone();
            SetMaterialProperties();
            UpdateVFXMask();
            UpdateDrips();
            UpdateSpeedMultiplier();
        }

        /// <summary>
        /// Only the feet-up value is clamped before it reaches the materials and the submesh
        /// controller; the head-down value is passed as given.
        /// </summary>
        private void SetMaterialSedimentState(float bottomUpAmount, float topDownAmount)
        {
            bottomUpAmount = Mathf.Clamp01(bottomUpAmount);
            
            foreach (SkinnedMeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.material.SetFloat(sedimentTransitionBottomUpId, bottomUpAmount);
                meshRenderer.material.SetFloat(sedimentTransitionTopDownId, topDownAmount);
            }

            if (submeshAnimationController != null)
            {
                submeshAnimationController.bottomUpThreshold = bottomUpAmount;
                submeshAnimationController.topDownThreshold = topDownAmount;
            }
        }

        /// <summary>
        /// Gates both the mask setup and each mask update on having a particle system and at least
        /// one skinned renderer.
        /// </summary>
        private bool HasValidData()
        {
            return coatParticleSystem != null && meshRenderers.Length > 0;
        }

        private void InitializeParticleMaskTexture()
        {
            if (!HasValidData())
            {
                return;
            }

            int resolution = 16 << (int)vfxMaskresolution;
            
            vfxMaskRT = new RenderTexture(resolution, resolution, 0, GraphicsFormat.R32G32B32A32_SFloat);
            vfxMaskRT.enableRandomWrite = true;
            vfxMaskRT.Create();

            vfxMaskCSInstance = Instantiate(vfxMaskCS);
            // The X group size sets the group count used for both axes in the indirect args: 64
            // texels with 8-wide groups gives 8 × 8 groups.
            vfxMaskCSInstance.GetKernelThreadGroupSizes(0, out uint xSize, out uint ySize, out _);
            vfxMask = new Texture2D(resolution, resolution, TextureFormat.R8, false);
            threadGroups = Mathf.CeilToInt(resolution / (float)xSize);

            vfxMaskCSInstance.SetTexture(0, "_VFXMask", vfxMaskRT);
            vfxMaskCSInstance.SetInt("_Height", resolution);

            //indirect args
            indirectArgsBuffer = new ComputeBuffer(1, 4 * sizeof(uint), ComputeBufferType.IndirectArguments);
            // DispatchIndirect reads the first three values as the X, Y and Z group counts.
            args = new []
            {
                threadGroups,
                threadGroups,
                1,
                0
            };
            indirectArgsBuffer.SetData(args);
            
            //vfx shape module data
            shapeModule = coatParticleSystem.shape;
            shapeModule.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
            // Particles are emitted from the first skinned renderer found on the animator
            // instance.
            shapeModule.skinnedMeshRenderer = meshRenderers[0];
            
            //async readback
            renderTextureRequest = AsyncGPUReadback.Request(vfxMaskRT, mipIndex: 0, dstFormat: GraphicsFormat.R32G32B32A32_SFloat, 
                OnRenderTextureAsyncReadbackRequestCompleted);
        }

        /// <summary>
        /// Returns early when setup never ran, which is detected by the missing particle system or
        /// render texture.
        /// </summary>
        private void ReleaseParticleMaskTexture()
        {
            if (coatParticleSystem == null)
            {
                return;
            }

            if (!vfxMaskRT)
            {
                return;
            }
            
            Destroy(vfxMaskCSInstance);
            // The pending readback must finish before the render texture it reads is released.
            renderTextureRequest.WaitForCompletion();
            vfxMaskRT.Release();
            Destroy(vfxMaskRT);
            Destroy(vfxMask);

            if (vfxMaskColors.IsCreated)
            {
                vfxMaskColors.Dispose();   
            }

            if (indirectArgsBuffer != null)
            {
                indirectArgsBuffer.Dispose();
                indirectArgsBuffer.Release();
                indirectArgsBuffer = null;
            }
        }
        
        /// <summary>
        /// Plays the particles and regenerates the mask only while some coat remains, then keeps at
        /// most one readback in flight by requesting a new one only after the previous has
        /// completed.
        /// </summary>
        private void UpdateVFXMask()
        {
            if (!HasValidData())
            {
                return;
            }
            
            if (coatParticleSystem == null)
            {
                return;
            }
            
            if (sedimentAmountBottomUp > 0f || sedimentAmountTopDown > 0f)
            {
                coatParticleSystem.Play();
                vfxMaskCSInstance.SetFloat(sedimentTransitionBottomUpId, sedimentAmountBottomUp);
                vfxMaskCSInstance.SetFloat(sedimentTransitionTopDownId, sedimentAmountTopDown);
                vfxMaskCSInstance.DispatchIndirect(0, indirectArgsBuffer);
            }
            else
            {
                coatParticleSystem.Stop();
            }

            if (renderTextureRequest.done)
            {
                renderTextureRequest = AsyncGPUReadback.Request(vfxMaskRT, mipIndex: 0,
                    dstFormat: GraphicsFormat.R32G32B32A32_SFloat, OnRenderTextureAsyncReadbackRequestCompleted);
            }
        }
        
        /// <summary>
        /// The readback data is only valid during this callback, so it is copied into a persistent
        /// array, reallocated only when the length changes, and pushed into the R8 texture that
        /// masks where coat particles spawn.
        /// </summary>
        private void OnRenderTextureAsyncReadbackRequestCompleted(AsyncGPUReadbackRequest request)
        {
            if (!request.hasError)
            {
                NativeArray<Color> readbackData = request.GetData<Color>();
                if (!vfxMaskColors.IsCreated || vfxMaskColors.Length != readbackData.Length)
                {
                    if (vfxMaskColors.IsCreated)
                    {
                        vfxMaskColors.Dispose();
                    }
                    vfxMaskColors = new NativeArray<Color>(readbackData.Length, Allocator.Persistent);
                }
                vfxMaskColors.CopyFrom(readbackData);
                vfxMask.SetPixels(vfxMaskColors.ToArray());
                vfxMask.Apply();
                
                if (coatParticleSystem != null)
                {
                    shapeModule.texture = vfxMask;
                }
            }
        }
    }
}
