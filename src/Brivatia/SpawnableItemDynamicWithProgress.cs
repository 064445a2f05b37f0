using DG.Tweening;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Spawnable item which changes based on game progress
    /// </summary>
    public class SpawnableItemDynamicWithProgress : SpawnableItem
    {
        public GameProgressionMarker progressMarker;

        /// <summary>
        /// Active only while progress is not met
        /// </summary>
        public GameObject inactiveWhenProgressMet;

        /// <summary>
        /// Active only while progress is met
        /// </summary>
        public GameObject activeWhenProgressMet;

        // Update is called once per frame
        void Update()
        {
            bool isProgressMet = IsProgressMet();

            // SetActive is called only on change, so the cost each frame stays small.
            if( activeWhenProgressMet && activeWhenProgressMet.activeSelf != isProgressMet)
            {
                activeWhenProgressMet.SetActive(isProgressMet);
            }

            if( inactiveWhenProgressMet && inactiveWhenProgressMet.activeSelf != !isProgressMet)
            {
                inactiveWhenProgressMet.SetActive(!isProgressMet);
            }
        }

        bool IsProgressMet()
        { 
            // Until the game is ready, progress counts as not met, so the inactive object shows.
            return AppManagerSomerville.IsGameReady && AppManagerSomerville.singleton.gameStatus.CheckGameProgress(progressMarker);
        }
    }
}
