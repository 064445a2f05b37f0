/*
 * Serializable Animator parameter name with an on/off flag; hash converts the name on first read
 * and caches it, and the cache itself is not serialized.
 */
using System;
using UnityEngine;
namespace brivatia
{
    [Serializable]
    public class AnimatorVariable
    {
        public bool isEnabled;
        public string variableName = "";
        [System.NonSerialized]
        int variableHash = -1;
        public int hash
        {
            get
            {
                if (variableHash == -1)
                {
                    variableHash = Animator.StringToHash(variableName);
                }
                return variableHash;
            }
        }
    }
}
