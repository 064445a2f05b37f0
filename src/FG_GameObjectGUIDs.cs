/*
 * Keeps hidden, serialized arrays of GUID strings and Unity objects. It sets one static dirty
 * flag, shared by all instances, on construction, Awake, OnDisable and OnDestroy.
 */
using System;
using UnityEngine;

public class FG_GameObjectGUIDs : MonoBehaviour
{
    [HideInInspector]
    public string[] guids = new string[0];

    [HideInInspector]
    public UnityEngine.Object[] objects = new UnityEngine.Object[0];

    [NonSerialized]
    public static bool _dirty = true;

    FG_GameObjectGUIDs()
    {
        _dirty = true;
    }

    void Awake()
    {
        _dirty = true;
    }

    void OnDisable()
    {
        _dirty = true;
    }

    void OnDestroy()
    {
        _dirty = true;
    }
}
