/*
 * Turns a shader cut flag on or off for every skinned mesh under a character in one call.
 * DoneExecuting resolves the renderers once through SetupSkinnedRenderers and caches the array. It
 * then writes 1 or 0 to the cut property, depending on isCut. It finishes at once in every path,
 * including when the character cannot be resolved.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_CharacterEffectCutsTrigger : LogicCommand_Action
    {
        /// <summary>
        /// The property ID is computed once, so each SetInt call avoids a string lookup.
        /// </summary>
        private static readonly int cut = Shader.PropertyToID("JOHN_CUT");

        public enum Action
        {
            Cut
        }

        public Object m_Character;
        private SkinnedMeshRenderer[] meshRenderers;
        public bool isCut;

        public Action action;

        public override bool DoneExecuting()
        {
            switch (action)
            {
                case Action.Cut:
                    SetupSkinnedRenderers();
                    if (meshRenderers != null)
                    {
                        if (isCut)
                        {
                            for (int i = 0; i < meshRenderers.Length; ++i)
                            {
                                // Destroyed renderers and renderers without a material are
                                // skipped. Reading material gives each renderer its own material
                                // instance, so the flag does not spread to other objects that
                                // share the asset.
                                if (meshRenderers[i] && meshRenderers[i].material)
                                {
                                    meshRenderers[i].material.SetInt(cut, 1);
                                }
                            }    
                            return true;
                        }
                        else
                        {
                            for (int i = 0; i < meshRenderers.Length; ++i)
                            {
                                if (meshRenderers[i] && meshRenderers[i].material)
                                {
                                    meshRenderers[i].material.SetInt(cut, 0);
                                }
                            }    
                            return true;
                        }
                    }

                    break;
            }
            return true;
        }

        private void SetupSkinnedRenderers()
        {
            // Resolution happens only while the cache is empty, so renderers added to the
            // character later are not picked up.
            if (meshRenderers == null && m_Character != null)
            {
                Transform resolvedGameObject =
                    ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(m_Character);
                if (resolvedGameObject)
                {
                    meshRenderers = resolvedGameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                }
            }
        }
    }
}
