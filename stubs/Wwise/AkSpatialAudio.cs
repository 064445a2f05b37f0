// Stands in for the Wwise Unity integration's spatial-audio and send types (AkRoom, AkSurfaceReflector, AkRoomParams,
// AkTransform, AkExtent, AkAuxSendArray): plain holders of the values set.
using System.Collections.Generic;
using UnityEngine;

public class AkRoom : MonoBehaviour
{
    public const ulong INVALID_ROOM_ID = ulong.MaxValue;
}

public class AkSurfaceReflector : MonoBehaviour
{
    public const ulong INVALID_GEOMETRY_ID = ulong.MaxValue;
}

public class AkRoomParams
{
    public Vector3 Up;
    public Vector3 Front;
    public uint ReverbAuxBus;
    public float ReverbLevel;
    public float TransmissionLoss;
    public float RoomGameObj_AuxSendLevelToSelf;
    public bool RoomGameObj_KeepRegistered;
}

/// <summary>A position with its front and top directions.</summary>
public class AkTransform
{
    internal Vector3 Position;
    internal Vector3 OrientationFront;
    internal Vector3 OrientationTop;

    public void Set(float in_positionX, float in_positionY, float in_positionZ, float in_orientFrontX, float in_orientFrontY, float in_orientFrontZ, float in_orientTopX, float in_orientTopY, float in_orientTopZ)
    {
        Position = new Vector3(in_positionX, in_positionY, in_positionZ);
        OrientationFront = new Vector3(in_orientFrontX, in_orientFrontY, in_orientFrontZ);
        OrientationTop = new Vector3(in_orientTopX, in_orientTopY, in_orientTopZ);
    }
}

/// <summary>Half-extents of a box (a portal's opening).</summary>
public class AkExtent
{
    public float halfWidth;
    public float halfHeight;
    public float halfDepth;
}

/// <summary>A list of aux-bus sends (bus ID and send level) for one game object.</summary>
public class AkAuxSendArray
{
    internal readonly List<KeyValuePair<uint, float>> sends = new List<KeyValuePair<uint, float>>();

    public void Reset()
    {
        sends.Clear();
    }

    public bool Add(uint in_AuxBusID, float in_fValue)
    {
        sends.Add(new KeyValuePair<uint, float>(in_AuxBusID, in_fValue));
        return true;
    }

    public int Count()
    {
        return sends.Count;
    }
}
