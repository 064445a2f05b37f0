using System.Collections.Generic;
using UnityEngine;

namespace brivatia {
    public class RenderToSurface : MonoBehaviour {

        public GameObject CaptureCamera;

        public List<GameObject> SurfacesToRenderOn = new List<GameObject>();

        public RenderTexture RefTexture;

        // Use this for initialization
        void Start() {
            // If no texture was given then create one
            if (RefTexture == null) {
                // A texture made here is 1024 square with a 24-bit depth buffer and is owned by
                // this component.
                RefTexture = new RenderTexture(1024, 1024, 24, RenderTextureFormat.ARGB32);
                RefTexture.Create();
            }
            
            // Assign the texture to the camera, so it knows what to record
            CaptureCamera.GetComponent<Camera>().targetTexture = RefTexture;

            // Assign the texture to the surface(s), so it knows what materials to use
            foreach (var surface in SurfacesToRenderOn) {
                // The .material call instances each surface's material, so only these renderers
                // show the capture.
                surface.GetComponent<Renderer>().material.mainTexture = RefTexture;
            }
        }
    }
}
