/*
 * Holds references to a render texture and a camera; the class defines no behaviour.
 */
using UnityEngine;

namespace Brivatia
{
    public class RenderTextureBaker : MonoBehaviour
    {
        public RenderTexture renderTexture;
        public Camera camera;
    }
}
