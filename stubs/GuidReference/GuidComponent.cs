// Stands in for the cross-scene GUID reference library (global-namespace GuidComponent): a small working replacement.
// The component keeps its System.Guid serialized as a byte array and registers it with GuidManager when it wakes
// (or when CreateGuid is called) and unregisters on destroy. As in the library, a GUID is unique among live objects:
// a copy (an instantiated clone carries the same bytes) whose GUID is already registered to another object gets a
// fresh GUID, so references keep resolving to the original.
using System;
using UnityEngine;

public class GuidComponent : MonoBehaviour
{
    [SerializeField]
    private byte[] serializedGuid;

    private Guid m_Guid = Guid.Empty;
    private string m_CreatedBy = "";
    private bool m_Registered;

    /// <summary>Who created or registered this GUID, and whether it is registered.</summary>
    public string DebugInfo
    {
        get { return GetDebugInfo(); }
    }

    public string GetDebugInfo()
    {
        return string.Format("created by {0}, {1}", m_CreatedBy, m_Registered ? "registered" : "not registered");
    }

    public Guid GetGuid()
    {
        if (m_Guid == Guid.Empty && serializedGuid != null && serializedGuid.Length == 16)
        {
            m_Guid = new Guid(serializedGuid);
        }
        return m_Guid;
    }

    /// <summary>Makes sure this object has a GUID (a new one if it had none or if another live object holds it) and registers it.</summary>
    public void CreateGuid(string createdBy)
    {
        m_CreatedBy = createdBy;
        if (GetGuid() == Guid.Empty)
        {
            SetGuid(Guid.NewGuid());
        }
        while (!GuidManager.Add(this))
        {
            SetGuid(Guid.NewGuid());
        }
        m_Registered = true;
    }

    private void SetGuid(Guid guid)
    {
        m_Guid = guid;
        serializedGuid = guid.ToByteArray();
    }

    private void Awake()
    {
        CreateGuid("Awake");
    }

    private void OnDestroy()
    {
        if (m_Registered)
        {
            GuidManager.Remove(this);
            m_Registered = false;
        }
    }
}
