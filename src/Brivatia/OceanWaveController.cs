/*
 * Publishes ocean wave parameters to all shaders as globals. The wave entries go into a structured
 * compute buffer, and the effector values and global scale factors go into float globals.
 * ExecuteAlways lets it run in the editor, where Update pushes the values every frame. In play
 * mode the values are pushed only on enable and on inspector edits. The buffer is created in
 * OnEnable and released in OnDisable.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
    [ExecuteAlways]
    public class OceanWaveController : MonoBehaviour
    {
        public const int WAVE_AMOUNT = 10;

        [System.Serializable]
        public struct WaveSettings
        {
            public Vector2 direction;
            public float steepness;
            public float size;
            public float speed;
            public float strength;
        }

        public float effectorHardness;
        public float effectorWaveStrength;
        public float effectorFoamStrength;

        /// <summary>
        /// Expected to hold WAVE_AMOUNT entries so that it fills the buffer exactly.
        /// </summary>
        public WaveSettings[] waves = new WaveSettings[WAVE_AMOUNT];
        public float globalWaveStrengthFactor = 1f;
        public float globalWaveSpeedFactor = 1f;
        public float globalWaveSizeFactor = 1f;

        private ComputeBuffer waveBuffer;

        private void OnEnable()
        {
            // A stride of 6 * 4 = 24 bytes matches WaveSettings: a Vector2 plus four floats, which
            // is six 4-byte floats per wave.
            waveBuffer = new ComputeBuffer(WAVE_AMOUNT, 6 * 4, ComputeBufferType.Structured, ComputeBufferMode.Dynamic);
            UpdateWaves();
        }

        private void OnDisable()
        {
            if (waveBuffer != null)
            {
                waveBuffer.Release();
                waveBuffer = null;
            }
        }
        public void OnValidate()
        {
            UpdateWaves();
        }

        private void Update()
        {
            if (!Application.isPlaying)
                UpdateWaves();
        }

        public void UpdateWaves()
        {
            // Skipped after OnDisable, which clears the buffer.
            if (waveBuffer != null)
                waveBuffer.SetData(waves);
            Shader.SetGlobalBuffer("_GLOBAL_OceanWaves", waveBuffer);

            Shader.SetGlobalFloat("_GLOBAL_OceanEffectorHardness", effectorHardness);
            Shader.SetGlobalFloat("_GLOBAL_OceanEffectorWaveStrength", effectorWaveStrength);
            Shader.SetGlobalFloat("_GLOBAL_OceanEffectorFoamStrength", effectorFoamStrength);

            Shader.SetGlobalFloat("_GLOBAL_OceanWaveStrengthFactor", globalWaveStrengthFactor);
            Shader.SetGlobalFloat("_GLOBAL_OceanWaveSpeedFactor", globalWaveSpeedFactor);
            Shader.SetGlobalFloat("_GLOBAL_OceanWaveSizeFactor", globalWaveSizeFactor);
        }
    }
}
