/*
 * Writes this object's world position to the named global shader vector every frame, in the editor
 * too, with w set to zero.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteAlways]
    public class EtnaArmorPositionPassthrough : MonoBehaviour
    {
        public string globalPropertyName = "";

        void Update()
        {
            Shader.SetGlobalVector(globalPropertyName, transform.position);
        }

    }
}
