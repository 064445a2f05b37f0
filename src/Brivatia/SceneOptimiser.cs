/*
 * Switches collected scene lights on or off by their distance from a focus point once the game and
 * main player are ready. Each Update first retargets centreOfFocus to the entity found for
 * focusOnEntity. The first time grabLights is set and roots exist, it collects the lights under
 * sceneRoots and skips toggling for that frame. Every later frame, DoUpdate enables each collected
 * light within clipDistance and disables the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class SceneOptimiser : MonoBehaviour
    {
        public bool grabLights = true;
        public bool enableClipping = true;

        public AssetTagID focusOnEntity;
        public Transform centreOfFocus;
        [Range(0, 100)]
        public float clipDistance = 20.0f;
        public List<GameObject> sceneRoots;
        public List<string> ignoreList;

        List<Light> allLights = new List<Light>();

        private void Update()
        {
            if(!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }
            float dTime = Time.deltaTime;
            

            if (focusOnEntity)
            {
                EntityBase entity = AppManagerSomerville.Helper_FindEntity(focusOnEntity);
                if(entity)
                {
                    centreOfFocus = entity.transform;
                }
            }
            if(grabLights && sceneRoots.Count > 0)
            {
                // Cleared so that collection runs once; setting grabLights again re-collects from
                // the current roots.
                grabLights = false;
                GrabLights();
                return;
            }
            
            DoUpdate(dTime);
            
        }
        void GrabLights()
        {
            List<Light> lights = new List<Light>();
            foreach (var go in sceneRoots) 
            {
                lights.AddRange(go.GetComponentsInChildren<Light>(true));
            }
            allLights.Clear();
            foreach(Light light in lights)
            {
                // Exact match on the light's GameObject name; ignored lights are never toggled.
                if(!ignoreList.Contains(light.name))
                {
                    allLights.Add(light);
                }
            }
        }
        void DoUpdate(float elapsed)
        {
            // Squared distances avoid a square root. With clipDistance 20 the limit is 400, so a
            // light 15 units away (225) is enabled and one 25 units away (625) is disabled.
            float clipDstSqr = clipDistance*clipDistance;
            foreach(Light light in allLights)
            {
                if(light)
                {
                    bool enableTarget = true;
                    if (enableClipping)
                    {
                        if(centreOfFocus)
                        {
                            Vector3 delta = (light.transform.position - centreOfFocus.position);  
                            float minDstSqr = clipDstSqr;
                            enableTarget = (delta.sqrMagnitude < minDstSqr);
                        }
                        else
                        {
                            // With clipping on but no focus, every light is switched off; with
                            // clipping off, every light is switched on.
                            enableTarget = false;
                        }
                    }
                    if(light.enabled != enableTarget)
                    {
                        light.enabled = enableTarget;
                    }
                }
            }
        }
    }
}
