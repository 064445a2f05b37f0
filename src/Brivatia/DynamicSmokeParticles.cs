/*
 * Pushes inspector smoke settings into the ParticleSystemRenderer's MaterialPropertyBlock whenever
 * the component is validated in the editor or enabled. The int fields limited to 0–1 act as on/off
 * switches and go to the shader's boolean properties through SetInt. The other fields go as
 * colours and floats. The renderer is looked up lazily and cached.
 */
using UnityEngine;

namespace brivatia
{
    public class DynamicSmokeParticles : MonoBehaviour
    {
        // !!!! IF YOU'RE MISSING OUT ON SHADERGRAPH PROPERTIES ADD THEM MANUALLY IN THE PROPERTY BLOCK !!!!

        [SerializeField] private Color lightColor;
        [SerializeField] private Color shadowColor;

        [Header("LightDirection")]
        [SerializeField] [Range(0f, 1f)] private int useFakeLightDirection;
        [SerializeField] [Range(-1f, 1f)] private float fakeLightDirection_X;
        [SerializeField] [Range(-1f, 1f)] private float fakeLightDirection_Y = 1;
        [Header("Alpha")]
        [SerializeField] [Range(0f, 1f)] private float finalAlpha = 1f;
        [Header("Distortion")]
        [SerializeField] private float distortionVal = 0.025f;
        [SerializeField] [Range(0f, 1f)] private int useSubtraction;
        [Header("Extra")]
        [SerializeField] [Range(0f, 1f)] private int useSoftParticle = 1;
        [SerializeField] private float softParticle = 0.25f;
        [SerializeField] [Range(0f, 1f)] private int useCameraFade = 1;
        [SerializeField] private float CameraFadeOffset = 0.1f;
        [SerializeField] private float CameraFadeRange = 1f;

        private ParticleSystemRenderer psRenderer;
        /// <summary>
        /// Caches the ParticleSystemRenderer on first use; without one on this object,
        /// UpdateProperties cannot run.
        /// </summary>
        ParticleSystemRenderer rend
        {
            get
            {
                if (psRenderer == null)
                {
                    psRenderer = GetComponent<ParticleSystemRenderer>();
                }
                return psRenderer;
            }
        }

        /// <summary>
        /// Runs in the editor on every inspector change, so edits show at once without entering
        /// Play mode.
        /// </summary>
        void OnValidate()
        {
            UpdateProperties();
        }

        private void OnEnable()
        {
            UpdateProperties();
        }

        private void UpdateProperties()
        {
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();

            // Reading the current block first keeps properties set elsewhere that are not
            // overwritten here.
            rend.GetPropertyBlock(materialPropertyBlock);
            // Each key is a shader property reference name; a mistyped key leaves the shader's
            // value unchanged without any error.
            materialPropertyBlock.SetColor("Color_9A028EF1", lightColor);
            materialPropertyBlock.SetColor("Color_2CE64C3D", shadowColor);
            materialPropertyBlock.SetInt("Boolean_81F36862", useSoftParticle);
            materialPropertyBlock.SetFloat("Vector1_946A079", softParticle);
            materialPropertyBlock.SetInt("Boolean_FD866BCF", useFakeLightDirection);
            materialPropertyBlock.SetFloat("Vector1_C401A71", fakeLightDirection_X);
            materialPropertyBlock.SetFloat("Vector1_326ECE9C", fakeLightDirection_Y);
            materialPropertyBlock.SetInt("Boolean_30E95653", useSubtraction);
            materialPropertyBlock.SetFloat("Vector1_CFB8F5B4", finalAlpha);
            materialPropertyBlock.SetFloat("Vector1_6F7B4C44", distortionVal);
            materialPropertyBlock.SetInt("Boolean_95289A2F", useCameraFade);
            materialPropertyBlock.SetFloat("Vector1_8FDF027", CameraFadeOffset);
            materialPropertyBlock.SetFloat("Vector1_7D6799A", CameraFadeRange);
            rend.SetPropertyBlock(materialPropertyBlock);
        }
    }
}
