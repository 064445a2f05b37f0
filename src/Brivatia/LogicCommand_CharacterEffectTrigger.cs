/*
 * Raises a dirt shader value on a character's skinned meshes by a small amount on each poll until
 * it reaches effectMaxAmount. The progress is kept in the first renderer's material, not in a
 * field. On each poll SetupSkinnedRenderers reads that value into startEffectAmount, and
 * DoneExecuting adds one frame's step to it and writes the result to every renderer. The Bloody
 * action only resolves the renderers and then finishes.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_CharacterEffectTrigger : LogicCommand_Action
    {
        public enum Action
        {
            Dirt,
            Bloody,
        }

        private static readonly int DirtThresholdId = Shader.PropertyToID("STANDARDSURFACE_JOHN_DIRTTHRESHOLD");
        
        public Object m_Character;
        private SkinnedMeshRenderer[] meshRenderers;

        /// <summary>
        /// Units per second. Each frame's step is Time.deltaTime times this value, clamped to at
        /// most 1.
        /// </summary>
        public float effectSpeed = 1.0f;
        private float effectAmount;

        private float startEffectAmount;

        [Range(0f, 1f)]
        public float effectMaxAmount = 1.0f;

        public Action action;

        public override bool DoneExecuting()
        {
            switch (action)
            {
                case Action.Dirt:
                    SetupSkinnedRenderers();
                    // Rebuilt from the material on each poll. With a speed of 1 at 50 frames per
                    // second, going from 0 to a max of 1 takes about 50 polls of 0.02.
                    effectAmount =  Mathf.Clamp01(startEffectAmount);
                    if (effectAmount >= effectMaxAmount)
                    {
                        // A value at or above the cap, including one that a previous step pushed
                        // past it, is written back as exactly effectMaxAmount before the command
                        // finishes.
                        effectAmount = effectMaxAmount;
                        if (meshRenderers != null)
                        {
                            for (int i = 0; i < meshRenderers.Length; ++i)
                            {
                                if (meshRenderers[i] != null)
                                {
                                    meshRenderers[i].material.SetFloat(DirtThresholdId, effectAmount);    
                                }
                            }    
                        }
                        
                        return true;
                    }
                    else
                    {
                        effectAmount +=  Mathf.Clamp01(Time.deltaTime * effectSpeed);
                        if (meshRenderers != null)
                        {
                            for (int i = 0; i < meshRenderers.Length; ++i)
                            {
                                if (meshRenderers[i] != null)
                                {
                                    meshRenderers[i].material.SetFloat(DirtThresholdId, effectAmount);
                                }
                            }    
                        }
                    }

                    return false;
                case Action.Bloody:
                    SetupSkinnedRenderers();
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
                }
            }

            if (meshRenderers != null)
            {
                switch (action)
                {
                    case Action.Dirt:
                        // Only the first renderer is read as the source of the current amount. It
                        // must exist and have a material; otherwise the previous startEffectAmount
                        // is kept.
                        if (meshRenderers[0] && meshRenderers[0].material)
                        {
                            startEffectAmount = meshRenderers[0].material.GetFloat(DirtThresholdId);
                        }
                        
                        break;
                    case Action.Bloody:
                        break;
                }
            }

          

        }
    }
}
