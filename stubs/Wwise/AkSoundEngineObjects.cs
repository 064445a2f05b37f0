// Stands in for the Wwise sound engine (AkSoundEngine): the per-game-object settings (position, room, aux sends,
// scaling) and the spatial-audio rooms and portals, accepted and kept; nothing is rendered from them.
using System.Collections.Generic;
using UnityEngine;

public static partial class AkSoundEngine
{
    private sealed class GameObjectSettings
    {
        public Vector3 position;
        public Vector3 front;
        public Vector3 top;
        public ulong roomId = AkRoom.INVALID_ROOM_ID;
        public float scalingFactor = 1f;
        public readonly List<Vector3> positions = new List<Vector3>();
        public AkMultiPositionType multiPositionType;
        public readonly List<KeyValuePair<uint, float>> auxSends = new List<KeyValuePair<uint, float>>();
    }

    private sealed class Portal
    {
        public AkTransform transform = new AkTransform();
        public AkExtent extent = new AkExtent();
        public bool enabled;
        public ulong frontRoom;
        public ulong backRoom;
        public float obstruction;
        public float occlusion;
    }

    private static readonly Dictionary<GameObject, GameObjectSettings> s_GameObjects = new Dictionary<GameObject, GameObjectSettings>();
    private static readonly Dictionary<ulong, AkRoomParams> s_Rooms = new Dictionary<ulong, AkRoomParams>();
    private static readonly Dictionary<ulong, Portal> s_Portals = new Dictionary<ulong, Portal>();
    private static AkPanningRule s_PanningRule = AkPanningRule.AkPanningRule_Speakers;

    private static GameObjectSettings Settings(GameObject gameObject)
    {
        GameObjectSettings settings;
        if (!s_GameObjects.TryGetValue(gameObject, out settings))
        {
            settings = new GameObjectSettings();
            s_GameObjects[gameObject] = settings;
        }
        return settings;
    }

    /// <summary>Drops what is kept for game objects that have been destroyed.</summary>
    internal static void ForgetDestroyedGameObjectsNow()
    {
        List<GameObject> destroyed = new List<GameObject>();
        foreach (GameObject gameObject in s_GameObjects.Keys)
        {
            if (gameObject == null)
            {
                destroyed.Add(gameObject);
            }
        }
        foreach (GameObject gameObject in s_ObjectRtpc.Keys)
        {
            if (gameObject == null)
            {
                destroyed.Add(gameObject);
            }
        }
        foreach (GameObject gameObject in s_Switches.Keys)
        {
            if (gameObject == null)
            {
                destroyed.Add(gameObject);
            }
        }
        foreach (GameObject gameObject in destroyed)
        {
            s_GameObjects.Remove(gameObject);
            s_ObjectRtpc.Remove(gameObject);
            s_Switches.Remove(gameObject);
        }
    }

    public static AKRESULT SetObjectPosition(GameObject gameObject, Transform transform)
    {
        if (gameObject == null || transform == null)
        {
            return AKRESULT.AK_Fail;
        }
        GameObjectSettings settings = Settings(gameObject);
        settings.position = transform.position;
        settings.front = transform.forward;
        settings.top = transform.up;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetObjectPosition(GameObject gameObject, Vector3 position, Vector3 forward, Vector3 up)
    {
        if (gameObject == null)
        {
            return AKRESULT.AK_Fail;
        }
        GameObjectSettings settings = Settings(gameObject);
        settings.position = position;
        settings.front = forward;
        settings.top = up;
        return AKRESULT.AK_Success;
    }

    /// <summary>Several positions for one game object (a sound heard from each); the first becomes its position.</summary>
    public static AKRESULT SetMultiplePositions(GameObject in_GameObjectID, AkPositionArray in_pPositions, ushort in_NumPositions, AkMultiPositionType in_eMultiPositionType)
    {
        if (in_GameObjectID == null || in_pPositions == null)
        {
            return AKRESULT.AK_Fail;
        }
        GameObjectSettings settings = Settings(in_GameObjectID);
        settings.positions.Clear();
        for (int i = 0; i < in_NumPositions && i < in_pPositions.positions.Count; ++i)
        {
            settings.positions.Add(in_pPositions.positions[i]);
        }
        if (settings.positions.Count > 0)
        {
            settings.position = settings.positions[0];
        }
        settings.multiPositionType = in_eMultiPositionType;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetScalingFactor(GameObject in_GameObjectID, float in_fAttenuationScalingFactor)
    {
        if (in_GameObjectID == null || in_fAttenuationScalingFactor <= 0f)
        {
            return AKRESULT.AK_Fail;
        }
        Settings(in_GameObjectID).scalingFactor = in_fAttenuationScalingFactor;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetGameObjectAuxSendValues(GameObject in_gameObjectID, AkAuxSendArray in_aAuxSendValues, uint in_uNumSendValues)
    {
        if (in_gameObjectID == null)
        {
            return AKRESULT.AK_Fail;
        }
        List<KeyValuePair<uint, float>> sends = Settings(in_gameObjectID).auxSends;
        sends.Clear();
        if (in_aAuxSendValues != null)
        {
            for (int i = 0; i < in_uNumSendValues && i < in_aAuxSendValues.sends.Count; ++i)
            {
                sends.Add(in_aAuxSendValues.sends[i]);
            }
        }
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetPanningRule(AkPanningRule in_ePanningRule)
    {
        s_PanningRule = in_ePanningRule;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRoom(ulong in_RoomID, AkRoomParams in_roomParams, ulong in_GeometryID, string in_pName)
    {
        if (in_RoomID == AkRoom.INVALID_ROOM_ID || in_roomParams == null)
        {
            return AKRESULT.AK_Fail;
        }
        s_Rooms[in_RoomID] = in_roomParams;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT RemoveRoom(ulong in_RoomID)
    {
        return s_Rooms.Remove(in_RoomID) ? AKRESULT.AK_Success : AKRESULT.AK_IDNotFound;
    }

    public static AKRESULT SetGameObjectInRoom(GameObject in_gameObjectID, ulong in_CurrentRoomID)
    {
        if (in_gameObjectID == null)
        {
            return AKRESULT.AK_Fail;
        }
        Settings(in_gameObjectID).roomId = in_CurrentRoomID;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRoomPortal(ulong in_PortalID, AkTransform Transform, AkExtent Extent, bool bEnabled, ulong FrontRoom, ulong BackRoom)
    {
        if (Transform == null || Extent == null)
        {
            return AKRESULT.AK_Fail;
        }
        Portal portal;
        if (!s_Portals.TryGetValue(in_PortalID, out portal))
        {
            portal = new Portal();
            s_Portals[in_PortalID] = portal;
        }
        portal.transform.Set(Transform.Position.x, Transform.Position.y, Transform.Position.z, Transform.OrientationFront.x, Transform.OrientationFront.y, Transform.OrientationFront.z, Transform.OrientationTop.x, Transform.OrientationTop.y, Transform.OrientationTop.z);
        portal.extent.halfWidth = Extent.halfWidth;
        portal.extent.halfHeight = Extent.halfHeight;
        portal.extent.halfDepth = Extent.halfDepth;
        portal.enabled = bEnabled;
        portal.frontRoom = FrontRoom;
        portal.backRoom = BackRoom;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetPortalObstructionAndOcclusion(ulong in_PortalID, float in_fObstruction, float in_fOcclusion)
    {
        Portal portal;
        if (!s_Portals.TryGetValue(in_PortalID, out portal))
        {
            return AKRESULT.AK_IDNotFound;
        }
        portal.obstruction = in_fObstruction;
        portal.occlusion = in_fOcclusion;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT RemovePortal(ulong in_PortalID)
    {
        return s_Portals.Remove(in_PortalID) ? AKRESULT.AK_Success : AKRESULT.AK_IDNotFound;
    }
}

public enum AkMultiPositionType
{
    MultiPositionType_SingleSource = 0,
    MultiPositionType_MultiSources = 1,
    MultiPositionType_MultiDirections = 2,
}

/// <summary>Stands in for the Wwise integration's AkPositionArray: positions gathered for SetMultiplePositions.</summary>
public class AkPositionArray
{
    internal readonly List<Vector3> positions = new List<Vector3>();

    public AkPositionArray(uint in_Count)
    {
    }

    public void Reset()
    {
        positions.Clear();
    }

    public void Add(Vector3 in_Pos, Vector3 in_Forward, Vector3 in_Top)
    {
        // Forward and top are dropped here; the integration's array keeps each position's
        // orientation.
        positions.Add(in_Pos);
    }
}
