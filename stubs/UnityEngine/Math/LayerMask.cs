// Stands in for the Unity engine (UnityEngine.LayerMask): a 32-bit layer mask, and the project's layer names in one
// fixed table (Unity's built-in layers plus the names the scripts ask for).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        /// Layer index -> name; empty entries are unnamed layers.
        private static readonly string[] s_LayerNames = BuildLayerNames();

        private static string[] BuildLayerNames()
        {
            string[] names = new string[32];
            for (int i = 0; i < 32; i++)
            {
                names[i] = "";
            }
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[6] = "BlocksBodyPart_All";
            names[7] = "IsWalkableGroundNonBlocking";
            return names;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// The layer's index, or -1 for a name no layer has.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            for (int i = 0; i < 32; i++)
            {
                if (s_LayerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// The layer's name, or "" for an unnamed or out-of-range layer.
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= 32)
            {
                return "";
            }
            return s_LayerNames[layer];
        }

        /// The mask of the named layers; unknown names add nothing.
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException("layerNames");
            }
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
