/*
 * Shield sediment whose height grows as the player gets closer while charge power is positive, and
 * shrinks toward 0.01 otherwise. Every change is eased by lerpSpeed.
 */
using UnityEngine;

namespace brivatia
{
    public class RedChargeTargetSedimentShield : RedChargeTarget_Dane
    {
        [SerializeField]
        private float heightModifier = 1f;
        [SerializeField]
        private float lerpSpeed = 2f;

        private float proximityToJohn;

        override protected void Update()
        {
            base.Update();
            var newPos = transform.localScale;
            if (ProtoChargePower.currentRedChargePower > 0)
            {
                var distance = (transform.position - AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position).magnitude;
                // The target height is heightModifier divided by distance. At 2 units with a
                // modifier of 1 it is 0.5; at zero distance the float division gives infinity.
                proximityToJohn = 1f / distance * heightModifier;
                newPos.y = proximityToJohn;
            }
            else
            {
                newPos.y = 0.01f;
            }
            transform.localScale = Vector3.Lerp(transform.localScale, newPos, Time.deltaTime * lerpSpeed);
        }
    }
}
