/*
 * Wets a character by stepping a rain-wetness shader value toward 1 on all its skinned meshes, and
 * dries it by clearing the character's in-rain flag. As with dirt, the progress is read back from
 * the first renderer's material on each poll, so DoneExecuting only adds one frame's step and
 * writes it out. SetupSkinnedRenderers caches the renderers and the environment effects component
 * of the resolved character on first use.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_CharacterWetnessTrigger : LogicCommand_Action
    {
        private static readonly int RainWetnessThresholdId = Shader.PropertyToID("STANDARDSURFACE_JOHN_RAINWETNESSTHRESHOLD");
        
        public enum Action
        {
            GetWet,
            DryUp
        }
        
        public Object m_Character;
        private SkinnedMeshRenderer[] meshRenderers;
        private EntityComponentEnvironmentEffects envEffect;

        /// <summary>
        /// Copied into the environment effects component on every poll while the wetness is still
        /// rising.
        /// </summary>
        public bool isInRain;

        [ConditionalHideAttribute("action", ConditionalHideAttribute.Comparer.Equals,
            (int) LogicCommand_CharacterWetnessTrigger.Action.GetWet)]
        public float wetnessSpeed = 1.0f;

        private float wetnessAmount;

        private float startWetnessAmount;

        public Action action;

        private bool IsValidMaterialAtIndex(int index)
        {
            // The bounds check comes first, so an index past the end of the array is rejected
            // before it is read. The other two checks skip destroyed renderers and renderers
            // without a material.
            return meshRenderers.Length > index && meshRenderers[index] && meshRenderers[index].material;
        }

        public override bool DoneExecuting()
        {
            switch (action)
            {
                case Action.GetWet:
                    SetupSkinnedRenderers();
                    wetnessAmount =  Mathf.Clamp01(startWetnessAmount);
                    
                    // Full wetness is pinned at 1 on every renderer and the command finishes.
                    // Below that, the command takes one step and keeps running.
                    if (wetnessAmount >= 1)
                    {
                        wetnessAmount = 1;
                        for (int i = 0; i < meshRenderers.Length; ++i)
                        {
                            if (IsValidMaterialAtIndex(i))
                            {
                                meshRenderers[i].material.SetFloat(RainWetnessThresholdId, wetnessAmount);
                            }
                        }
                        return true;
                    }

                    envEffect.inRain = isInRain;
                    // For example, a start of 0.4 with a deltaTime of 0.02 and a speed of 1 gives
                    // 0.42 on this poll, and the next poll reads 0.42 back as its start.
                    wetnessAmount +=  Mathf.Clamp01(Time.deltaTime * wetnessSpeed);
                    for (int i = 0; i < meshRenderers.Length; ++i)
                    {
                        if (IsValidMaterialAtIndex(i))
                        {
                            meshRenderers[i].material.SetFloat(RainWetnessThresholdId, wetnessAmount);
                        }

                    }

                    return false;
                case Action.DryUp:
                    SetupSkinnedRenderers();

                    // DryUp only clears the rain flag and finishes either way. The shader wetness
                    // value is left as it is.
                    if (envEffect.inRain)
                    {
                        envEffect.inRain = false;
                        return true;
                    }

                    return true;
            }

            return true;
        }

        private void SetupSkinnedRenderers()
        {
            if (meshRenderers == null && m_Character != null)
            {
                Transform resolvedGameObject =
                    ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(m_Character);
                if (resolvedGameObject)
                {
                    meshRenderers = resolvedGameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                    envEffect = resolvedGameObject.GetComponentInChildren<EntityComponentEnvironmentEffects>();
                }
            }

            if (meshRenderers != null)
            {
                if (IsValidMaterialAtIndex(0))
                {
                    startWetnessAmount = meshRenderers[0].material.GetFloat(RainWetnessThresholdId);
                }
            }
        }
    }
}
