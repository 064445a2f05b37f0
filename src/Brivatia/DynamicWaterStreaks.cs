/*
 * Applies water-streak shader settings to the renderer's MaterialPropertyBlock on validate and
 * enable. The settings are colour, soft particle, upper and lower mesh scale, mask, noise and
 * distortion tiling. Each field goes to one named shader property, and this script writes only the
 * property block, not the material.
 */
using UnityEngine;

namespace brivatia
{
    public class DynamicWaterStreaks : MonoBehaviour
    {
        // !!!! IF YOU'RE MISSING OUT ON SHADERGRAPH PROPERTIES ADD THEM MANUALLY IN THE PROPERTY BLOCK !!!!

        private Material mat;

        [SerializeField] private Color color;
        [SerializeField] private float softParticle;
        [Header("Mesh")]
        [SerializeField] private float upperScale = 1;
        [SerializeField] private float lowerScale = 1;
        [Header("Mask")]
        [SerializeField][Range(0f, 1f)] private float maskShape;
        [SerializeField][Range(0f, 5f)] private float maskPower = 2;
        [Header("Noise")]
        [SerializeField][Range(0f, 1f)] private float noiseAmount;
        [SerializeField] private Vector4 noiseTile_Speed = new Vector4(1,1,0,0);
        [Header("Distort")]
        [SerializeField] private Vector4 distortTile_Speed = new Vector4(1, 1, 0, 0);

        private Renderer waterStreakRenderer;
        /// <summary>
        /// Looks up the Renderer once and caches it; a missing Renderer is searched for again on
        /// each access.
        /// </summary>
        private Renderer WaterStreakRenderer
        {
            get
            {
                if (waterStreakRenderer == null)
                {
                    waterStreakRenderer = GetComponent<Renderer>();
                }
                return waterStreakRenderer;
            }
        }

        /// <summary>
        /// Reapplies on each inspector change in the editor so tweaks appear immediately.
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

            // Fetching the existing block first keeps other properties on this renderer intact.
            WaterStreakRenderer.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.SetColor("_Color", color);
            materialPropertyBlock.SetFloat("_SoftParticle", softParticle);
            materialPropertyBlock.SetFloat("_UpperScale", upperScale);
            materialPropertyBlock.SetFloat("_LowerScale", lowerScale);
            materialPropertyBlock.SetFloat("_MaskShape", maskShape);
            materialPropertyBlock.SetFloat("_MaskPower", maskPower);
            materialPropertyBlock.SetVector("_NoiseTileSpeed", noiseTile_Speed);
            // noiseAmount is sent under the key _NoisePower, so the field name and shader name
            // differ here.
            materialPropertyBlock.SetFloat("_NoisePower", noiseAmount);
            materialPropertyBlock.SetVector("_DistortTileSpeed", distortTile_Speed);
            WaterStreakRenderer.SetPropertyBlock(materialPropertyBlock);
        }

    }
}
