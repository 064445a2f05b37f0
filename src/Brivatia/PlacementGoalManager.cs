/*
 * Scans all active registered goals and returns the nearest one on the ground plane among those
 * whose own catchment test passes. It returns null when no manager instance exists or no goal
 * qualifies.
 */
using UnityEngine;

namespace brivatia
{
    public class PlacementGoalManager : RegisteredObjectManagerSingleton<PlacementGoal>
    {
        public static PlacementGoal IsWithinCatchment(PlacementGoalUser user, Vector3 position, Quaternion rotation, bool checkRotation)
        {
            PlacementGoal retGoal = null;
            float retDistance = 0.0f;
            if (RegisteredObjectManagerSingleton<PlacementGoal>.Instance)
            {
                foreach (PlacementGoal goal in RegisteredObjectManagerSingleton<PlacementGoal>.Instance.ActiveItems)
                {
                    // Entries that Unity reports as destroyed are skipped.
                    if (goal)
                    {
                        if (goal.IsWithinCatchment(user, position, rotation, checkRotation, out float distanceSquared))
                        {
                            // The strict comparison keeps the first goal found when two distances
                            // tie.
                            if ((retGoal == null) || (retDistance > distanceSquared))
                            {
                                retGoal = goal;
                                retDistance = distanceSquared;
                            }
                        }
                    }
                }
            }

            return retGoal;
        }
    }
}
