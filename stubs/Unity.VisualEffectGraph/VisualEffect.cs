// Stands in for the Visual Effect Graph (UnityEngine.VFX.VisualEffect): the values the code sets are kept per
// property id and type and read back; no graph runs, so events start nothing and nothing is drawn. A graph
// property counts as present once the code has set a value of that type on it.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Vector3> vector3s = new Dictionary<int, Vector3>();
        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public bool HasFloat(int nameID)
        {
            return floats.ContainsKey(nameID);
        }

        public void SetFloat(int nameID, float f)
        {
            floats[nameID] = f;
        }

        public bool HasVector3(int nameID)
        {
            return vector3s.ContainsKey(nameID);
        }

        public void SetVector3(int nameID, Vector3 v)
        {
            vector3s[nameID] = v;
        }

        public void SetVector3(string name, Vector3 v)
        {
            SetVector3(Shader.PropertyToID(name), v);
        }

        public bool HasTexture(int nameID)
        {
            return textures.ContainsKey(nameID);
        }

        public void SetTexture(int nameID, Texture t)
        {
            textures[nameID] = t;
        }

        public void SendEvent(string eventName)
        {
        }
    }
}
