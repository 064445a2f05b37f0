/*
 * Points an orthographic camera at a square render texture and exposes that texture globally as
 * _GLOBAL_InteractionEffectsRT. Awake sizes the texture from the enum. Update waits until
 * Camera.main exists, then once attaches a position constraint so this camera follows the main
 * camera at a fixed offset. Every frame, Update also publishes this camera's position and
 * orthographic size so shaders can map world positions into the texture.
 */
using UnityEngine;
using UnityEngine.Animations;
using static UnityEngine.Rendering.HighDefinition.ScalableSettingLevelParameter;

namespace brivatia
{
    [RequireComponent(typeof(PositionConstraint))]
    [RequireComponent(typeof(Camera))]
    public class InteractionEffectsController : MonoBehaviour
    {
        public enum RTResolution
        {
            _256, _512, _1024, _2048
        }

        public RTResolution renderTextureResolution;

        Camera orthoCam;
        PositionConstraint positionConstraint;
        RenderTexture interactionEffectsRT;
        bool locked;

        void Awake()
        {
            positionConstraint = GetComponent<PositionConstraint>();
            orthoCam = GetComponent<Camera>();

            // Each enum step doubles the size: _256 gives 256 << 0 = 256, and _2048 gives 256 << 3
            // = 2048.
            int resolutionValue = 256 << (int)renderTextureResolution;
            interactionEffectsRT = new RenderTexture(resolutionValue, resolutionValue, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm, 0);
            orthoCam.targetTexture = interactionEffectsRT;

            Shader.SetGlobalTexture("_GLOBAL_InteractionEffectsRT", interactionEffectsRT);
        }

        void Update()
        {
            // The locked flag makes the source get added only once. Without it, AddSource would
            // append another constraint source on every frame.
            if (!locked)
            {
                if (Camera.main != null)
                {
                    ConstraintSource constraintSource = new ConstraintSource();
                    constraintSource.sourceTransform = Camera.main.transform;
                    constraintSource.weight = 1;

                    positionConstraint.AddSource(constraintSource);
                    // The camera sits 100 units up and 20 units along z from the main camera's
                    // position.
                    positionConstraint.translationOffset = new Vector3(0, 100, 20);
                    positionConstraint.locked = true;
                    locked = true;
                    positionConstraint.constraintActive = true;
                }
            }

            // w holds orthographicSize, which is half the camera's vertical view height in world
            // units.
            Shader.SetGlobalVector("_GLOBAL_InteractionEffectsCam", new Vector4(transform.position.x, transform.position.y, transform.position.z, orthoCam.orthographicSize));
        }
    }
}
