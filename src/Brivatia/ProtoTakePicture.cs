/*
 * Each time this component is enabled, resolves the linked object to a camera flash item and fires
 * its flash.
 */
using brivatia;
using UnityEngine;

namespace brivatia
{
    public class ProtoTakePicture : MonoBehaviour
    {
        public Object cameraFlash;
        
        void OnEnable()
        {
            var flash = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<CameraFlashItem>(cameraFlash);
            flash.DoFlash();
        }
    }
}
