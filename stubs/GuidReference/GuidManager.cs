// Stands in for the cross-scene GUID reference library (global-namespace GuidManager): a small working replacement.
// It maps each registered GUID to its GameObject, resolves GUIDs to GameObjects, and tells the listeners of a GUID
// when its object is registered (added) or unregistered (removed).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GuidManager
{
    private class GuidInfo
    {
        public GuidComponent component;
        public Action<GameObject> onAdded;
        public Action onRemoved;
    }

    private static readonly Dictionary<Guid, GuidInfo> s_Infos = new Dictionary<Guid, GuidInfo>();

    /// <summary>Registers the component under its GUID; false when another live object already holds that GUID.</summary>
    internal static bool Add(GuidComponent component)
    {
        Guid guid = component.GetGuid();
        GuidInfo info;
        if (s_Infos.TryGetValue(guid, out info))
        {
            if (info.component == component)
            {
                return true;
            }
            if (info.component != null)
            {
                return false;
            }
        }
        else
        {
            info = new GuidInfo();
            s_Infos[guid] = info;
        }
        info.component = component;
        if (info.onAdded != null)
        {
            info.onAdded(component.gameObject);
        }
        return true;
    }

    internal static void Remove(GuidComponent component)
    {
        GuidInfo info;
        if (s_Infos.TryGetValue(component.GetGuid(), out info) && ReferenceEquals(info.component, component))
        {
            info.component = null;
            if (info.onRemoved != null)
            {
                info.onRemoved();
            }
            if (info.onAdded == null && info.onRemoved == null)
            {
                s_Infos.Remove(component.GetGuid());
            }
        }
    }

    public static GameObject ResolveGuid(Guid guid)
    {
        GuidInfo info;
        if (s_Infos.TryGetValue(guid, out info) && info.component != null)
        {
            return info.component.gameObject;
        }
        return null;
    }

    /// <summary>Resolves the GUID now and keeps the callbacks, raised whenever an object with this GUID is registered or unregistered.</summary>
    internal static GameObject ResolveGuid(Guid guid, Action<GameObject> onAdded, Action onRemoved)
    {
        GuidInfo info;
        if (!s_Infos.TryGetValue(guid, out info))
        {
            info = new GuidInfo();
            s_Infos[guid] = info;
        }
        info.onAdded += onAdded;
        info.onRemoved += onRemoved;
        return info.component != null ? info.component.gameObject : null;
    }

    /// <summary>True when this very component is the one registered under its GUID.</summary>
    public static bool ContainsGUIDAndGameObject(GuidComponent component)
    {
        GuidInfo info;
        return component != null && s_Infos.TryGetValue(component.GetGuid(), out info) && info.component == component;
    }

    /// <summary>One line per known GUID: the GUID, the registered object's name (or none) and whether anything listens.</summary>
    public static List<string> GetDebug()
    {
        List<string> lines = new List<string>();
        lines.Add(string.Format("GuidManager: {0} GUIDs known", s_Infos.Count));
        foreach (KeyValuePair<Guid, GuidInfo> pair in s_Infos)
        {
            string objectName = pair.Value.component != null ? pair.Value.component.gameObject.name : "(none)";
            bool listened = pair.Value.onAdded != null || pair.Value.onRemoved != null;
            lines.Add(string.Format("{0} => {1}{2}", pair.Key, objectName, listened ? " (listened)" : ""));
        }
        return lines;
    }
}
