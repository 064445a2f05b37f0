/*
 * Fades a post-processing volume and a full-screen custom pass in as the main camera moves into
 * this object's forward detection cone. It fades them out when the camera leaves or line of sight
 * is blocked. CameraTracking runs on the render pipeline's per-camera begin event, which is
 * subscribed in OnEnable and removed in OnDisable. It writes one weight to both the volume and a
 * private copy of the pass material. Update switches the pass volume off once strength is under
 * 0.05, and SetCustomPassEffectStrength switches it on at 0.05 or more.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace Brivatia
{
    [ExecuteAlways]
    public class BeamCameraDetector : MonoBehaviour
    {
        public float maxDetectionAngle;
        public float innerThresholdAngle = 10;
        public float maxRaycastDistance = 50;

        public LayerMask layerMask;

        public Volume beamPPVolume;
        public CustomPassVolume beamCustomPassVolume;
        public Material beamCustomPassVolumeMaterial;

        private Material customPassMaterialInstance;
        private bool cameraInBeam;

        private void OnEnable()
        {
            if (customPassMaterialInstance == null)
            {
                // The copy keeps strength writes off the shared material asset. It is kept across
                // disable and enable, so only one copy is made.
                customPassMaterialInstance = new Material(beamCustomPassVolumeMaterial);
            }
            
            ((FullScreenCustomPass)beamCustomPassVolume.customPasses[0]).fullscreenPassMaterial = customPassMaterialInstance;
            
            RenderPipelineManager.beginCameraRendering += CameraTracking;
            
            SetPPVolumeWeight(0);
            SetCustomPassEffectStrength(0);
        }

        private void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= CameraTracking;
        }

        void Update()
        {
            if (customPassMaterialInstance != null)
            {
                if (customPassMaterialInstance.GetFloat("_EffectStrength") < 0.05f)
                {
                    if (beamCustomPassVolume != null)
                        beamCustomPassVolume.enabled = false;
                }
            }
        }

        void CameraTracking(ScriptableRenderContext ctx, Camera camera)
        {
            // The component also runs in the editor, but only the camera tagged MainCamera in play
            // mode is tracked.
            if (!camera.CompareTag("MainCamera") || !Application.isPlaying)
                return;

            var direction = camera.transform.position - transform.position;
            var angleToCamera = Vector3.Angle(direction.normalized, transform.forward);

            if (Mathf.Abs(angleToCamera) < maxDetectionAngle * 0.5f &&
                Vector3.Distance(camera.transform.position, transform.position) < maxRaycastDistance)
            {
                cameraInBeam = true;
                
                // The ray stops at the camera, so geometry behind it is ignored. Any hit in
                // layerMask zeroes both effects while cameraInBeam stays true.
                if (Physics.Raycast(transform.position, direction.normalized, Mathf.Min(maxRaycastDistance, direction.magnitude), layerMask.value))
                {
                    SetPPVolumeWeight(0);
                    SetCustomPassEffectStrength(0);
                    return;
                }
                    
                // Example: maxDetectionAngle 60 with innerThresholdAngle 10 gives 0 at 30° off
                // axis, 1 within 5°, and 0.5 at 17.5°.
                var weight = Mathf.InverseLerp(maxDetectionAngle * 0.5f, innerThresholdAngle * 0.5f, angleToCamera);
                SetPPVolumeWeight(weight);
                SetCustomPassEffectStrength(weight);

                Debug.DrawLine(transform.position, camera.transform.position, Color.Lerp(Color.red, Color.green, weight));
            }
            else
            {
                // The cameraInBeam flag makes the reset run once per exit instead of every frame
                // spent outside the cone.
                if (cameraInBeam)
                    OnCameraExit();
            }
        }

        public void OnCameraExit()
        {
            cameraInBeam = false;
            SetPPVolumeWeight(0);
            SetCustomPassEffectStrength(0);
        }

        public void SetPPVolumeWeight(float weight)
        {
            if (beamPPVolume != null)
                beamPPVolume.weight = weight;
        }

        public void SetCustomPassEffectStrength(float strength)
        {
            if (strength >= 0.05f && beamCustomPassVolume != null)
                beamCustomPassVolume.enabled = true;
            
            if (customPassMaterialInstance != null)
                customPassMaterialInstance.SetFloat("_EffectStrength", strength);
        }
    }
}
