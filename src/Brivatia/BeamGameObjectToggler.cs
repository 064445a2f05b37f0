/*
 * Shows a list of objects while the inherited beam factor is at or above beamEffectThreshold, and
 * hides them all in Start. Below the threshold they are hidden again, unless enableOnce is set, in
 * which case the first activation sticks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivatia
{
    public class BeamGameObjectToggler : BeamAffectedObject
    {
        public List<GameObject> gameObjects;

        [Range(0, 1)]
        public float beamEffectThreshold;
        public bool enableOnce;
        
        private void Start()
        {
            foreach (var go in gameObjects)
            {
                go.SetActive(false);
            }
        }

        protected override void Update()
        {
            base.Update();

            // A threshold of 0 keeps them active every frame, because the base class only writes
            // factors from 0 to 1.
            if (beamEffectFactor >= beamEffectThreshold)
            {
                foreach (var go in gameObjects)
                {
                    go.SetActive(true);
                }
            }
            else
            {
                if (!enableOnce)
                {
                    foreach (var go in gameObjects)
                    {
                        go.SetActive(false);
                    }
                }
            }
        }
    }
}
