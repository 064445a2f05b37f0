/*
 * Shows an effect where an object meets a fluid surface and paints a trail on a water surface
 * below it. SetData records whether the object is at the top of the fluid and the surface height.
 * Update creates the effect under parentTransform the first time it is wanted. LateUpdate keeps it
 * at the surface height, starts or stops its particles, and raycasts down onto the Water layer to
 * draw at the hit point on a PaintableSurface.
 */
using UnityEngine;

namespace brivatia {
	public class EnvironmentEffectInFluid : MonoBehaviour {

        public Transform parentTransform;

        public GameObject topOfFluidEffectPrefab;
        /// <summary>
        /// Created once and kept; turning the effect off only stops its particles.
        /// </summary>
        private GameObject topOfFluidEffectInstance;
        
        private bool WantedOn { get; set; }

        private float fluidSurfaceY;
        private ParticleSystem particleSystem;
        private PaintableSurface paintableSurface;

        void Update()
        {
            if ( this.WantedOn && this.topOfFluidEffectInstance == null )
            {
                this.topOfFluidEffectInstance = Instantiate(
                        this.topOfFluidEffectPrefab,
                       this.parentTransform
                    );

                this.topOfFluidEffectInstance.transform.localPosition = Vector3.zero;
                this.topOfFluidEffectInstance.transform.localRotation = Quaternion.identity;

                this.particleSystem = topOfFluidEffectInstance.GetComponentInChildren<ParticleSystem>();
            }
        }

        /// <summary>
        /// WantedOn and the height take effect on the next Update and LateUpdate.
        /// </summary>
        public void SetData( bool atTopOfFluid, float _fluidSurfaceY )
        {
            this.fluidSurfaceY = _fluidSurfaceY;
            if ( atTopOfFluid )
            {
                this.WantedOn = true;
            }
            else
            {
                this.WantedOn = false;
            }
        }

        void LateUpdate()
        {
            if ( this.topOfFluidEffectInstance )
            {
                // For example, a surface at y 2 and a parent at y 1.5 give a local y of 0.5. This
                // matches the world height only when the parent is not rotated or scaled.
                float diff = this.fluidSurfaceY - this.parentTransform.position.y;
                this.topOfFluidEffectInstance.transform.localPosition = new Vector3(0, diff, 0);
            }

            if ( this.particleSystem )
            {
                if ( this.WantedOn )
                {
                    if ( !this.particleSystem.isPlaying )
                    {
                        this.particleSystem.Play();
                    }
                }
                else
                {
                    if ( this.particleSystem.isPlaying )
                    {
                        this.particleSystem.Stop();
                    }
                }
            }


            //check for paintable surface if want paint trail
            RaycastHit rRaycastHit;
            //subsurface seems using different solution, raycast against the water layer for the paint
            if( Physics.Raycast( this.parentTransform.position + Vector3.up * 20.0f, Vector3.down, out rRaycastHit, 100.0f, LayerMask.GetMask("Water") ) )
            {
                if( rRaycastHit.transform.TryGetComponent(out PaintableSurface t) )
                {
                    paintableSurface = t;
                }
                else
                {
                    // Leaving a paintable surface clears its texture before dropping the
                    // reference.
                    paintableSurface?.ClearRenderTexture();
                    paintableSurface = null;
                }
            }
            else
            {
                paintableSurface?.ClearRenderTexture();
                paintableSurface = null;
            }

            // Draws on every frame the object is over a paintable water surface; with none,
            // paintableSurface is null and nothing is drawn.
            paintableSurface?.DrawAtPoint(rRaycastHit.point);
        }
}}
