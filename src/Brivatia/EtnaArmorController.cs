/*
 * Each Update, in the editor as well as in play mode, copies the inspector's armor settings into
 * global shader properties named _GLOBAL_EtnaArmor_*. Every shader that reads those names gets the
 * same values without holding a reference to this component. The values fall into three groups:
 * base, wave and ripple. If several instances are active, the one whose Update runs last in a
 * frame sets the values.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteAlways]
    public class EtnaArmorController : MonoBehaviour
    {
        public Color mainColor = Color.black;
        /// <summary>
        /// Shows an HDR colour picker without alpha, so intensities above 1 can be set. The
        /// colour's alpha is still sent to shaders.
        /// </summary>
        [ColorUsage(false, true)]
        public Color armorGlowColor = Color.black;

        /// <summary>
        /// Range clamps only the inspector slider. Values set from scripts or animation reach the
        /// shader unclamped.
        /// </summary>
        [Range(-1, 1)]
        public float collapse;
        [Range(-1, 1)]
        public float rotate;
        public float floatingOffset;

        [Header("Wave properties")]
        [Range(0, 1)]
        public float waveOffset;
        [Range(0, 1)]
        public float waveWidth;
        [Range(-1, 1)]
        public float waveCollapse;
        [Range(-1, 1)]
        public float waveRotate;
        public float waveFloatingOffset;

        [Header("Ripple properties")]
        [Range(0, 2)]
        public float rippleRadius;
        [Range(0, 1)]
        public float rippleWidth;
        [Range(-1, 1)]
        public float rippleCollapse;
        [Range(-1, 1)]
        public float rippleRotate;
        public float rippleFloatingOffset;

        /// <summary>
        /// There is no change check, so values driven by animation or other scripts are published
        /// on every Update.
        /// </summary>
        void Update()
        {
            Shader.SetGlobalColor("_GLOBAL_EtnaArmor_Color", mainColor);
            Shader.SetGlobalColor("_GLOBAL_EtnaArmor_ArmorGlowColor", armorGlowColor);

            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_Collapse", collapse);
            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_Rotate", rotate);
            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_FloatingOffset", floatingOffset);

            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_WaveWidth", waveWidth);
            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_WaveOffset", waveOffset);
            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_WaveCollapse", waveCollapse);
            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_WaveRotate", waveRotate);
            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_WaveFloatingOffset", waveFloatingOffset);

            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_RippleRadius", rippleRadius);
            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_RippleWidth", rippleWidth);
            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_RippleCollapse", rippleCollapse);
            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_RippleRotate", rippleRotate);
            Shader.SetGlobalFloat("_GLOBAL_EtnaArmor_RippleFloatingOffset", rippleFloatingOffset);
        }
    }
}
