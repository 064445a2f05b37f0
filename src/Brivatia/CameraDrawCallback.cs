using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Brivatia
{
    /// <summary>
    /// Calls draw as each camera begins rendering, while the owner is active, until Stop.
    /// </summary>
    public class CameraDrawCallback
    {
        readonly GameObject owner;
        readonly Action<ScriptableRenderContext, Camera> draw;
        bool registered;

        public CameraDrawCallback(GameObject owner, Action<ScriptableRenderContext, Camera> draw)
        {
            this.owner = owner;
            this.draw = draw;
            // The static event holds this object and its delegate until Stop runs or the owner is
            // found destroyed.
            RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
            registered = true;
        }

        public void Stop()
        {
            if (registered)
            {
                RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
                registered = false;
            }
        }

        void OnBeginCameraRendering(ScriptableRenderContext context, Camera camera)
        {
            // Unity's == null is also true for a destroyed owner, so the callback unsubscribes
            // itself at the next camera render.
            if (owner == null)
            {
                Stop();
                return;
            }
            if (owner.activeInHierarchy && draw != null)
            {
                draw(context, camera);
            }
        }
    }
}
