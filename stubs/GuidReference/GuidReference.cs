// Stands in for the cross-scene GUID reference library (global-namespace GuidReference): a small working replacement.
// A serializable reference holding a GUID (as bytes); gameObject resolves it through GuidManager and is kept up to
// date as the target object is registered or unregistered, raising OnGuidAdded / OnGuidRemoved.
using System;
using UnityEngine;

[Serializable]
public class GuidReference
{
    [SerializeField]
    private byte[] serializedGuid;

    private GameObject m_CachedReference;
    private bool m_Listening;
    private Action<GameObject> m_OnGuidAdded;
    private Action m_OnGuidRemoved;

    public event Action<GameObject> OnGuidAdded
    {
        add { Listen(); m_OnGuidAdded += value; }
        remove { m_OnGuidAdded -= value; }
    }

    public event Action OnGuidRemoved
    {
        add { Listen(); m_OnGuidRemoved += value; }
        remove { m_OnGuidRemoved -= value; }
    }

    public Guid GetGUID
    {
        get { return serializedGuid != null && serializedGuid.Length == 16 ? new Guid(serializedGuid) : Guid.Empty; }
    }

    public GameObject gameObject
    {
        get
        {
            Listen();
            return m_CachedReference;
        }
    }

    private void Listen()
    {
        if (m_Listening || GetGUID == Guid.Empty)
        {
            return;
        }
        m_Listening = true;
        m_CachedReference = GuidManager.ResolveGuid(GetGUID, GuidAdded, GuidRemoved);
    }

    private void GuidAdded(GameObject target)
    {
        m_CachedReference = target;
        if (m_OnGuidAdded != null)
        {
            m_OnGuidAdded(target);
        }
    }

    private void GuidRemoved()
    {
        m_CachedReference = null;
        if (m_OnGuidRemoved != null)
        {
            m_OnGuidRemoved();
        }
    }
}
