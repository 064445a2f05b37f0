// Temporary placeholders of types owned by other parts; removed at merge.
// brivatia.RegisteredObject and RegisteredObjectManagerSingleton<T> are project classes the base part is writing in src/.
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public abstract class RegisteredObject : MonoBehaviour
    {
        public virtual bool DoRegister(bool register)
        {
            return true;
        }
    }

    public abstract class RegisteredObjectManagerSingleton<T> : MonoBehaviour where T : RegisteredObject
    {
        public static RegisteredObjectManagerSingleton<T> Instance
        {
            get { return null; }
        }

        public List<T> ActiveItems
        {
            get { return new List<T>(); }
        }

        public static bool Register(T item, bool register)
        {
            return false;
        }
    }
}
