/*
 * In the editor, copies the chosen DynamicBone's root bone name into rootBoneName and renames this
 * object to match, so the bone can be found by name at runtime.
 */
using UnityEngine;

using Brivatia;

namespace brivatia
{
    public class DynamicBoneSetup : MonoBehaviour
    {
        [Header("DynamicBone to base on")]
        public DynamicBone prefab;

        [Header("The bone will be found at runtime from name supplied here")]
        public string rootBoneName = "fill bone name here";

        void OnValidate()
        {
            if (prefab != null)
            {
                if (prefab.m_Root != null)
                {
                    if (rootBoneName != prefab.m_Root.name)
                    {
                        rootBoneName = prefab.m_Root.name;
                    }
                }
            }

            // This runs even without a prefab, so the object takes whatever rootBoneName holds,
            // including its placeholder default.
            if (gameObject.name != rootBoneName)
            {
                gameObject.name = rootBoneName;
            }
        }
    }
}
