/*
 * A target that steps through a list of visual states, one per hit. Each hit hides the current
 * state and shows the next one. At the end of the list it either wraps to the first state, or
 * spawns a destroyed effect and deactivates the GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class TargetShootableMultiState : TargetBase
    {
        /// <summary>
        /// Must be a valid index into visualStates whenever a hit arrives.
        /// </summary>
        public int currentStateIndex;
        public List<GameObject> visualStates;

        public bool statesWrapAround = true;

        public TemporaryObject spawnOnCollision;
        public TemporaryObject spawnOnDestroyed;
        public Transform spawnParent;

        public override void OnDamage(TargetDamager damager)
        {
            base.OnDamage(damager);

            if (spawnOnCollision)
                spawnOnCollision.Spawn(transform.position, Quaternion.identity, spawnParent);


            visualStates[currentStateIndex].SetActive(false);
            currentStateIndex++;

            if(currentStateIndex >= visualStates.Count)
            {
                if(statesWrapAround)
                {
                    currentStateIndex = 0; // loose destruction state
                }
                else
                {
                    if (spawnOnDestroyed)
                        spawnOnDestroyed.Spawn(transform.position, Quaternion.identity, spawnParent);

                    gameObject.SetActive(false);
                }
            }

            // Example with three states at index 2: the hit moves the index to 3. With wrapping,
            // state 0 is shown; otherwise nothing is shown and the object is deactivated.
            if(currentStateIndex < visualStates.Count)
            {
                visualStates[currentStateIndex].SetActive(true);
            }
        }
    }
}
