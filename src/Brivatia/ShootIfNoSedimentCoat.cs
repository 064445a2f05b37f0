/*
 * Each frame, once the game and main player are ready, turns the shooting object on while the
 * player is inside the zone and the sediment coat is off or not camouflaged, and off otherwise.
 */
using UnityEngine;

namespace brivatia
{
    public class ShootIfNoSedimentCoat : MonoBehaviour
    {
        [SerializeField]
        private ZoneBase zone = default(ZoneBase);

        [SerializeField]
        private GameObject shooting = null;

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                shooting.SetActive((!SedimentCoat.isActive || !SedimentCoat.instance.IsCamouflaged()) && (zone.IsInside(AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position)));
            }
        }
    }
}
