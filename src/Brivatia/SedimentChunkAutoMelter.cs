/*
 * Watches a chunk query volume and, once the share of nodes with any fill falls to meltThreshold,
 * switches on the sibling light caster to cast every frame. It then turns itself off, and the
 * caster with it, when fill reaches zero or stops dropping for a second of query results.
 */
using UnityEngine;

namespace Brivatia
{
    [RequireComponent(typeof(SedimentChunkQueryVolume))]
    [RequireComponent(typeof(SedimentLightCaster))]
    public class SedimentChunkAutoMelter : MonoBehaviour
    {
        [Header("Config")]
        [Range(0f, 1f)]
        [Tooltip("How melted the sediment within the query volume should be "
                     + "before the light caster kicks in to clean up what is left.")]
        public float meltThreshold = 0.25f;

        private SedimentChunkQueryVolume queryVolume;
        private SedimentLightCaster lightCaster;

        private const float disableAfterInactivePeriod = 1f;
        private float inactiveTimer = 0f;
        /// <summary>
        /// Starts at 0, so the first result after enabling counts as no progress.
        /// </summary>
        private float lastFillCount = 0f;

        private void OnEnable()
        {
            queryVolume = GetComponent<SedimentChunkQueryVolume>();
            lightCaster = GetComponent<SedimentLightCaster>();

            inactiveTimer = 0f;
            lastFillCount = 0f;

            queryVolume.enabled = true;

            // The caster stays off until the threshold is reached; its mode and action are forced
            // here whatever the inspector says.
            lightCaster.enabled = false;
            lightCaster.mode = SedimentLightCaster.Mode.Continuous;
            lightCaster.action = EnvironmentalSedimentSystem.Action.FreezeBeamNo3rdPhase;
        }

        private void OnDisable()
        {
            lightCaster.enabled = false;
        }

        private void Update()
        {
            if (queryVolume.TryGetAsyncQueryResult(out var queryResult))
            {
                if (queryResult.nodesWithAnyFillProportion <= meltThreshold)
                {
                    lightCaster.enabled = true;
                }

                var deltaFill = queryResult.nodesWithAnyFillProportion - lastFillCount;
                lastFillCount = queryResult.nodesWithAnyFillProportion;

                if (lightCaster.enabled)
                {
                    if (deltaFill >= 0f)
                    {
                        // Only frames that deliver a result add to the timer; a result equal to or
                        // above the previous one, such as 0.2 after 0.2, counts as idle time.
                        inactiveTimer += Time.deltaTime;

                        if (inactiveTimer >= disableAfterInactivePeriod)
                        {
                            // Disabling runs OnDisable, which also switches the caster off.
                            enabled = false;
                        }
                    }
                    else
                    {
                        inactiveTimer = 0f;
                    }
                }

                if (queryResult.nodesWithAnyFillProportion <= 0f)
                {
                    enabled = false;
                }
            }
        }
    }
}
