/*
 * Each frame, looks for the last item spawned by lightSpawner. Once one exists, it switches the
 * item's ChargeLight to zone charging with lightZone and destroys this component, so the setup
 * happens only once.
 */
using UnityEngine;

namespace brivatia
{
    public class SetSpawnedLightZone : MonoBehaviour
    {
        [SerializeField] PrefabSpawner lightSpawner;

        [SerializeField] ZoneBase lightZone;

        private void Update()
        {
            var jewel = SpawnDatabase.FindLastSpawnedItem<SpawnableItem>(lightSpawner.gameObject);

            if (jewel)
            {
                var charge = jewel.GetComponentInChildren<ChargeLight>(true);
                charge.chargeStyle = ChargeLight.eChargeStyle.Zone;
                charge.zone = lightZone;
                SomervilleUtils.EnsureLegalDestroy(this);
            }
        }
    }
}
