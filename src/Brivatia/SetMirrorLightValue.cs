/*
 * Copies the light value that light reports at the mirror's ChargeLight position into that mirror
 * light's intensity every frame. The mirror reference is resolved lazily and cached. Until both
 * the GameObject and a child ChargeLight are found, Update exits and retries on the next frame.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace brivatia
{
    public class SetMirrorLightValue : MonoBehaviour
    {
        [SerializeField]
        private ChargeLight light;
        [SerializeField]
        private UnityEngine.Object mirror;
        private ChargeLight mirrorLight;

        private void Update()
        {
            if (!mirrorLight)
            {
                var mirrorGO = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<SpawnableItem>(mirror, false);
                if (!mirrorGO)
                {
                    return;
                }
                mirrorLight = mirrorGO.GetComponentInChildren<ChargeLight>();
                if (!mirrorLight)
                {
                    return;
                }
            }
            
            var mirrorIntensity = light.RawLightValue(mirrorLight.transform.position);
            mirrorLight.chargeLight.intensity = mirrorIntensity;
        }
    }
}
