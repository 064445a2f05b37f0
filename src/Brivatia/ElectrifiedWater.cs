/*
 * Each frame, once the game is ready, marks the water dangerous while its zone overlaps the
 * electricity zone and shows the feedback object to match. It logs a message when the player
 * stands inside the zone while it is dangerous.
 */
using UnityEngine;

namespace brivatia {
    public class ElectrifiedWater : MonoBehaviour {
        [SerializeField] private ZoneBase        myZone;
        [SerializeField] private ZoneBase        electricitySource;
        [SerializeField] private GameObject      electricityFeedback;
        private                  bool            isDangerous;

        private void Update() {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady) {
                return;
            }
            
            isDangerous                           =  myZone.Overlaps(electricitySource);
            electricityFeedback                   .SetActive(isDangerous);
            
            if (isDangerous && myZone.IsInside(AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position)) {
                Debug.Log("ur dead!!");
            }
        }
    }
}
