/*
 * Base component that subscribes to the render pipeline's per-camera begin-render event while
 * CameraHookWanted is true, calling both OnCameraPreRender overloads before each camera renders.
 * The wish is re-read every Update through OnUpdate, so subclasses overriding OnUpdate must call
 * base to keep the subscription in step. Disabling or destroying the component unsubscribes it.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
    public class CameraHook : MonoBehaviour
    {
        private bool isHooked = false;

        public virtual bool CameraHookWanted => true;
            
        /// <summary>
        /// isHooked guards against adding the handler twice or removing one that was never added.
        /// </summary>
        private void Register(bool wanted)
        {
            if (wanted && !isHooked)
            {
                RenderPipelineManager.beginCameraRendering += DrawWithCamera;
            }
            else if (!wanted && isHooked)
            {
                RenderPipelineManager.beginCameraRendering -= DrawWithCamera;
            }

            isHooked = wanted;
        }

        public void Update()
        {
            OnUpdate(Time.deltaTime);
        }

        void EnsureRegistered()
        {
            var wanted = CameraHookWanted;
            if (wanted != isHooked)
            {
                Register(wanted);
            }
        }
        
        public virtual void OnUpdate(float elapsed)
        {
            EnsureRegistered();
        }

        protected virtual void OnEnable()
        {
            Register(CameraHookWanted);
        }

        protected virtual void OnDisable()
        {
            Register(false);
        }

        protected virtual void OnDestroy()
        {
            Register(false);
        }

        private void DrawWithCamera(ScriptableRenderContext context, Camera camera)
        {
            // The parameterless overload runs first, then the one given the render context and
            // camera.
            OnCameraPreRender();
            OnCameraPreRender(context, camera);
        }

        public virtual void OnCameraPreRender() {}
        protected virtual void OnCameraPreRender(ScriptableRenderContext context, Camera camera) {}
    }
}
