// Stands in for the Unity engine (UnityEngine.JsonUtility): real JSON, field based as in Unity. Written: the public
// fields and the [SerializeField] private ones (not static, const, readonly or [NonSerialized]) of the object and its
// base classes, base fields first; values that are numbers, bool, string, enums (as numbers), arrays and List<T>
// of these, nested [Serializable] classes and structs (a null one is written with its defaults, up to 10 levels
// deep) and Unity's vector, quaternion and color structs as {"x":..} / {"r":..} objects. Other fields (dictionaries,
// interfaces, nested arrays, delegates) are skipped. References to engine objects are written as {"instanceID":..}
// and not read back.
using System;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            JsonWriter.WriteRoot(sb, obj);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            Type type = typeof(T);
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            if (!JsonFields.IsComposite(type))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            object value = JsonFields.NewInstance(type);
            JsonReader.ReadInto(json, ref value);
            return (T)value;
        }
    }
}
