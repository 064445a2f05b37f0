/*
 * Returns the first BespokeAnimationData on the same GameObject whose performance matches the
 * request, or null if none matches. The components are fetched again on every call.
 */
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    public class BespokeAnimationCollection : MonoBehaviour 
    {
        public BespokeAnimationData GetPerformanceData(EntityAICommandSetDogCommand.eBespokePerformance performance)
        {
            List<BespokeAnimationData> animations = new List<BespokeAnimationData>(this.gameObject.GetComponents<BespokeAnimationData>());
            for (int i = 0; i < animations.Count; i++)
            {
                // The first match wins, so any later component with the same performance is never
                // returned.
                if (animations[i].performance == performance)
                    return animations[i];
            }

            return null;
        }
    }
}
