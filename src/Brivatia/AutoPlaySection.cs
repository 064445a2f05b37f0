/*
 * Groups AutoPlayCommands under a reload point: AutoPlayContent fills initialStep and matches
 * reloadPoint when starting, and OnValidate renames the object to the reload point's developerName
 * between asterisks.
 */
using UnityEngine;


namespace brivatia
{
    [AddComponentMenu("brivatia/Core/AutoPlaySection")]
    public class AutoPlaySection : MonoBehaviour
    {
        [Header("Are we started when a reload point begins?")]
        public GameProgressionReloadPoint reloadPoint;

        public AutoPlayCommand initialStep { get; set; }

        void OnValidate()
        {
            if (!UnityUtils.CanValidateObjectNow(gameObject))
                return;

            if(reloadPoint)
            {
                string target = string.Format("*** {0} ***", reloadPoint.developerName);
                if (gameObject.name != target)
                    gameObject.name = target;
            }
        }
    }
}
