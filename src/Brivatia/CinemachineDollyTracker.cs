using System.Collections.Generic;

using UnityEngine;

using Cinemachine;

namespace brivatia
{
  // Track path on Cinemachine Virtual Camera track dolly path
  [RequireComponent(typeof(CinemachineVirtualCamera))]
  public class CinemachineDollyTracker : MonoBehaviour, IHave01Control
  {
    #region Editor variables
    /// <summary>
    /// Progress on this path drives the camera while the player follows or joins it, is in its
    /// camera zone, or a bridge blend starts or ends on it.
    /// </summary>
    public PathBase m_GamePath;
    /// <summary>
    /// Fallback source of progress: when the player is inside this zone but not aligned to the game
    /// path, progress comes from the player's position in the zone.
    /// </summary>
    public CameraZone3D m_Zone;

    private CinemachineVirtualCamera m_Camera;
    private CinemachineTrackedDolly m_Dolly;

    [HideInInspector]
    // the dolly path which the camera is manipulated around, exktracted from the cinemachind dolly component
    public CinemachinePathBase m_DollyPath;

    private CinemachineComposer m_Composer;

    // Calculated value of the current progress on the game path (0.0-1.0)
    [Range(0f,1f)]
    [SerializeField]
    public float m_GamePathPerc;

    // Calculated value of the current progress on the dolly path (0.0-1.0)
    [Range(0f,1f)]
    [SerializeField]
    public float m_DollyPathPerc;

    // Manul key frame values for calculating the current position on the dolly path base on the current position on the game path
    // adjust this in the editor to create custom key value pairs for the camera position
    public List<Keyframe> keyframes;
    #endregion

    #region Structs
    /// <summary>
    /// Maps a game path time (0-1) to a dolly track position (0-1). The list is scanned in order,
    /// so entries must be sorted by gamePathTime ascending.
    /// </summary>
    [System.Serializable]
    public struct Keyframe
    {
      public float dollyTrackPerc;

      public float gamePathTime;

      public static bool operator ==(Keyframe a, Keyframe b)
      {
          return a.dollyTrackPerc == b.dollyTrackPerc && 
                a.gamePathTime == b.gamePathTime;
      }
      public static bool operator !=(Keyframe a, Keyframe b)
      {
        return !(a == b);
      }
      public override bool Equals(object obj)
      {
        if (obj is Keyframe)
          return this == (Keyframe)obj;
        else
          return base.Equals(obj);
      }
      /// <summary>
      /// Uses the default struct hash, so equal keyframes are not guaranteed to hash alike; avoid
      /// using Keyframe as a dictionary or set key.
      /// </summary>
      public override int GetHashCode()
      {
          return base.GetHashCode();
      }
    }
    #endregion

    #region Private variables
    private CameraManager m_CameraManager;

    [HideInInspector]
    // tracks whether the camera system sees this camera as active/not active
    public bool m_CameraActive;
    public bool m_EditMode;

    /// <summary>
    /// Set only once CameraManager accepts registration; registration is retried every update until
    /// it succeeds.
    /// </summary>
    private bool isRegistered = false;

    /// <summary>
    /// Damping values saved before an instant set zeroes them, restored when instant setting ends.
    /// </summary>
    private float xDamp;
    private float yDamp;
    private float zDamp;

    private float aimHorizDamp;
    private float aimVertDamp;

    // cache for storing the values of setting instaneous update due to teleport
    private bool prevValueCached;

    [HideInInspector]
    private bool m_InstantSet= true;

    /// <summary>
    /// The first positioning frame returns early, skipping the clear of m_InstantSet, so the second
    /// frame is also instant.
    /// </summary>
    private bool m_FirstLoad = true;
    #endregion

    #region Public variables
    public bool WasActiveLastFrame { get; protected set;} = false;
    public bool PlayerWasInside { get; protected set;} = false;
    public string DebugInfo = "";
    #endregion

    // --------------------------------------------------------------
    // Function:   Contains
    // Purpose:    Test whether a receiver is deemed to be 'inside' or outside. defaults to false on this system
    // Parameters: SceneCommunicatorReceiver receiver
    // Returns:    bool
    // --------------------------------------------------------------
    #region Editor interface
    public bool Contains (SceneCommunicatorReceiver receiver)
    {
      return false;
    }

    public string Get01FieldDisplayName()
    {
      return "Game Path Position";
    }
    public string Get01FieldSerialName()
    {
      return "m_GamePathPerc";
    }

    public Color Get01OutlineColour()
    {
      return new Color(0.94f, 0.7f, 0.0f);
    }

    public float Get01Value()
    {
      return m_GamePathPerc;
    }
    #endregion
    private void Awake()
    {
      if (m_DollyPath == null)
      {
        Debug.LogWarning("No Path set in CinemachineTrackedDolly, dolly tracker disabled");
      }

      // Reset runs after the null check, so the warning reflects the serialized value and
      // m_DollyPath is then refilled from the dolly component.
      Reset();
    }

    // --------------------------------------------------------------
    // Function: Reset
    // Purpose:  Handles setup of key variables + key value pairs for default key value pairs
    // Parameters: N/A
    // Returns: Void
    // --------------------------------------------------------------
    #region Initialisation
    public void Reset()
    {
      m_Camera = this.GetComponent<CinemachineVirtualCamera>();

      // Adds a tracked dolly body if the camera lacks one, so m_Dolly is never null after Reset.
      if (m_Camera.GetCinemachineComponent<CinemachineTrackedDolly>() == null)
      {
        m_Dolly = m_Camera.AddCinemachineComponent<CinemachineTrackedDolly>();
      }
      else
      {
        m_Dolly = m_Camera.GetCinemachineComponent<CinemachineTrackedDolly> ();
      }

      m_Composer = m_Camera.GetCinemachineComponent<CinemachineComposer>();

      m_DollyPath = m_Dolly.m_Path;
      xDamp = m_Dolly.m_XDamping;
      yDamp = m_Dolly.m_YDamping;
      zDamp = m_Dolly.m_ZDamping;

      // Defaults to an identity mapping: game path 0 maps to dolly 0, 1 to 1, with linear blending
      // between.
      if (keyframes == null || keyframes.Count == 0)
      {
        keyframes = new List<Keyframe>{
            new Keyframe{dollyTrackPerc = 0.0f, gamePathTime=0.0f},
            new Keyframe{dollyTrackPerc = 1f, gamePathTime=1f}};
      }
    }
    #endregion

    #region monobehaviour functions
    // --------------------------------------------------------------
    // Function: OnDisable
    // Purpose:  Unregisters this dolly tracker from the camera manager
    // Parameters: N/A
    // Returns: Void
    // --------------------------------------------------------------
    void OnDisable()
    {
      if (isRegistered)
      {
        // Only unregisters if registration succeeded, so a rejected tracker never asks the manager
        // to remove it.
        CameraManager.TryRegisterDolly(this, false);
        isRegistered = false;
      }
    }

    // --------------------------------------------------------------
    // Function: Update
    // Purpose:  Update from unity
    // Parameters: N/A
    // Returns: Void
    // --------------------------------------------------------------
    private void Update()
    {
      // The global flag picks exactly one of Update or LateUpdate, so DoUpdate runs once per
      // frame, before or after the player moves.
      if (!AppManagerSomerville.__UpdateGameCameraAfterPlayerUpdate)
      {
        DoUpdate();
      }
    }
    // --------------------------------------------------------------
    // Function: LateUpdate
    // Purpose:  Late update from unity
    // Parameters: N/A
    // Returns: Void
    // --------------------------------------------------------------
    private void LateUpdate()
    {
      if (AppManagerSomerville.__UpdateGameCameraAfterPlayerUpdate)
      {
        DoUpdate();
      }
    }

    private void DoUpdate()
    {
      #region registration
      // Per-frame status is cleared first so any early return below leaves the tracker reported as
      // inactive this frame.
      DebugInfo = "";
      WasActiveLastFrame = false;
      PlayerWasInside = false;

      if (!isRegistered)
      {
        isRegistered = CameraManager.TryRegisterDolly(this, true);
      }
      #endregion

      if (AppManagerSomerville.IsGameReady && m_DollyPath != null)
      {
        #region setup
        if (m_CameraManager == null)
        {
          if (AppManagerSomerville.singleton && AppManagerSomerville.singleton.gameStatus && AppManagerSomerville.singleton.gameStatus.cameraManager)
          {
            m_CameraManager = AppManagerSomerville.singleton.gameStatus.cameraManager;
          }
          else
          {
            // Skips the frame until the game status exposes a camera manager; it is looked up
            // again next frame.
            return;
          }
        }

        Transform target;
        EntityComponentPathFollower followComp;
        m_CameraManager.GetTarget(out target, out followComp);
        if(!target || !followComp)
        {
          return;
        }
        #endregion

        if(!GlobalCameraMixer.Instance)
        {
          return;
        }

        bool playerInsideZone = m_Zone != null && m_Zone.IsInside(target.position, false, true);
        PlayerWasInside = playerInsideZone;

        if ((m_GamePath != null && followComp && 
            (followComp.IsFollowingOrJoiningPath(m_GamePath) || 
             followComp.IsInPathCameraZone(m_GamePath, target.position)))
            || playerInsideZone || 
             // if in a bridge blend, make sure we are still working out the distance into the right path
             (GlobalCameraMixer.Instance.ActiveBridgeBlend &&
              (m_GamePath == GlobalCameraMixer.Instance.BridgeStartPath.m_PathBase ||
              m_GamePath == GlobalCameraMixer.Instance.BridgeNeighPath.m_PathBase)))
        {
          #region game path progress
          WasActiveLastFrame = true;
          // Path progress is used when aligned to the path or in a bridge blend on it; otherwise
          // the zone supplies progress, which requires m_Zone to be set.
          if ((m_GamePath && followComp &&
            (followComp.IsFollowingOrJoiningPath(m_GamePath) ||
            // as long as we are close to this path, and it is a camera zone, we are reasonably aligned to the point along the path
              (m_GamePath.m_PathType == PathBase.ePathType.CameraZone && 
               m_GamePath.PlayerShortestDistanceToPath() < m_GamePath.bendTowardPathDistance))) ||
              // checking camera blend on valid path, we have a camera path start and need to align the distance into the target path
              (GlobalCameraMixer.Instance.ActiveBridgeBlend &&
              m_GamePath && 
               (m_GamePath == GlobalCameraMixer.Instance.BridgeStartPath.m_PathBase ||
                m_GamePath == GlobalCameraMixer.Instance.BridgeNeighPath.m_PathBase)))
          {
            if (m_GamePath.m_PathType != PathBase.ePathType.CameraZone)
            {
              m_GamePathPerc = followComp.GetLastPathTime();
            }
            else
            {
              // getting choppy, should update only when not ina camera zone
              m_GamePathPerc = -1;
            }

            // -1 marks that no follower time was taken, so the closest point on the path is
            // computed instead.
            if (m_GamePathPerc == -1)
            {
              m_GamePathPerc = followComp.GetClosestPathTime(m_GamePath);
            }
          }
          else
          {
            m_GamePathPerc = m_Zone.CalculatePlayerPercInZone(target.position);   
          }
          #endregion
          #region camera value conversion
          int index;
          // Exact keyframe hits use the stored value; others interpolate between neighbours.
          // Example: keys (0.2->0.1) and (0.6->0.9), progress 0.4 gives proportion 0.5 and dolly
          // 0.5.
          if (GetKeyframeIndex(m_GamePathPerc, out index))
          {
            m_DollyPathPerc = keyframes[index].dollyTrackPerc;
          }
          else
          {
            var interpolatedValue = GetInterpolatedValue(m_GamePathPerc);
            m_DollyPathPerc = interpolatedValue.dollyTrackPerc;
          }

          if (HelperEditorSettings.DebugShowCameraDebug)
          {
            DebugInfo = string.Format("@{0}%", (int)(m_DollyPathPerc*100));
          }
          #endregion
          #region Camera positioning
          // On the start path of a bridge blend, the instant jump is cancelled so the camera damps
          // toward its position.
          if (GlobalCameraMixer.Instance.ActiveBridgeBlend && 
              m_GamePath == GlobalCameraMixer.Instance.BridgeStartPath.m_PathBase)
          {
            // need extra damping as it is using the position from the from path, through cinemachine
            m_InstantSet = false;
          }

          SetDollyTrackPerc(m_DollyPathPerc, m_InstantSet);
          if (m_FirstLoad)
          {
            m_FirstLoad = false;  // this seems to help with some alignment issues we had
            return;
          }
          #endregion
        // After the first positioned frame, later frames damp normally until the player leaves
        // this path.
        m_InstantSet = false;
        }
        else
        {
          // Leaving the path restores damping and re-arms the instant jump for the next entry.
          ResetDampening();
          m_InstantSet = true;
        }
      }
    }
    #endregion

    #region IHave0-1Control interface
    public void Set01Value(float progress)
    {
      // Clamps editor input into 0-1; e.g. 1.3 becomes 1 and -0.2 becomes 0.
      progress = progress < 0.0f ? 0.0f : progress;
      progress = progress > 1.0f ? 1.0f : progress;

      m_GamePathPerc = progress;

      if (m_Dolly == null || m_DollyPath == null)
      {
        Reset();
      }
    }
    #endregion

    #region Interface to cinemachine camera
    // --------------------------------------------------------------
    // Function:   GetDollyPathWorldPosition
    // Purpose:    gets the world position of a standardised 0-1 dolly track position
    // Parameters: float dollyPathPerc
    // Returns:    Vector3
    // --------------------------------------------------------------
    public Vector3 GetDollyPathWorldPosition(float dollyPathPerc)
    {
      if (m_Dolly == null || m_DollyPath == null)
      {
        Reset();
        return Vector3.zero;
      }

      // Dolly paths may use distance units; the 0-1 value is scaled by MaxPos. Example: MaxPos 20
      // and 0.25 gives unit 5.
      return m_DollyPath.EvaluatePositionAtUnit(m_Dolly.m_PositionUnits == CinemachinePathBase.PositionUnits.Normalized 
                                                ? dollyPathPerc 
                                                : dollyPathPerc * m_DollyPath.MaxPos, 
                                                m_Dolly.m_PositionUnits);
    }
    // --------------------------------------------------------------
    // Function:   GetDollyPathOrientation
    // Purpose:    gets the orientation of a standardised 0-1 dollypath position
    // Parameters: float dollyPathPerc
    // Returns:    Quaterniom
    // --------------------------------------------------------------
    public Quaternion GetDollyPathOrientation(float dollyPathPerc)
    {
      if (m_Dolly == null || m_DollyPath == null)
      {
        Reset();
        return Quaternion.identity;
      }
      
      return m_DollyPath.EvaluateOrientationAtUnit(m_Dolly.m_PositionUnits == CinemachinePathBase.PositionUnits.Normalized 
                                                ? dollyPathPerc 
                                                : dollyPathPerc * m_DollyPath.MaxPos, 
                                                m_Dolly.m_PositionUnits);
    }
    // --------------------------------------------------------------
    // Function:   GetClosestPointOnDollyTrack
    // Purpose:    this function returns a position relative to the 0-1 normalised system (fixes using 0-max pos)
    // Parameters: Vector3 point
    // Returns:    float
    // --------------------------------------------------------------
    public float GetClosestPointOnDollyTrack(Vector3 point)
    {
      if (m_DollyPath == null)
      {
        Reset();
        return 0.0f;
      }

      // Converts the path's own units back to 0-1; e.g. closest point 5 on a path with MaxPos 20
      // returns 0.25.
      return m_Dolly.m_PositionUnits != CinemachinePathBase.PositionUnits.Normalized 
                                   ? m_DollyPath.FindClosestPoint(point, 0, -1, 10)/m_DollyPath.MaxPos 
                                   : m_DollyPath.FindClosestPoint(point, 0, -1, 10);
    }
    // --------------------------------------------------------------
    // Function:   GetDollyTrackPerc
    // Purpose:    gets the current 0-1 position on a dolly track
    // Parameters: N/A
    // Returns:    float
    // --------------------------------------------------------------
    public float GetDollyTrackPerc()
    {
      if (m_Dolly == null || m_DollyPath == null)
      {
        Reset();
        return 0.0f;
      }

      return m_DollyPathPerc;
    }
    // --------------------------------------------------------------
    // Function:   SetDollyTrackPerc
    // Purpose:    Set the current 0 - 1 percentage position along the dolly track. Can also cause instant transition
    // Parameters: float dollyPathPerc, bool instantSet;
    // Returns:    void
    // --------------------------------------------------------------
    public void SetDollyTrackPerc(float dollyPathPerc, bool instantSet = false)
    {
      if (m_Dolly == null || m_DollyPath == null)
      {
        Reset();
        return;
      }

      m_DollyPathPerc = dollyPathPerc;

      // Damping is cached only on the first instant frame, so repeated instant frames do not
      // overwrite the saved values with zeros.
      if (instantSet && !prevValueCached)
      {
        // cache the prev value by saving it in temp variables and restore it once instant setting ends
        xDamp = m_Dolly.m_XDamping;
        yDamp = m_Dolly.m_YDamping;
        zDamp = m_Dolly.m_ZDamping;

        m_Dolly.m_XDamping = 0.0f;
        m_Dolly.m_YDamping = 0.0f;
        m_Dolly.m_ZDamping = 0.0f;

        if (m_Composer)
        {
          aimHorizDamp = m_Composer.m_HorizontalDamping;
          aimVertDamp = m_Composer.m_VerticalDamping;

          m_Composer.m_HorizontalDamping = 0.0f;
          m_Composer.m_VerticalDamping = 0.0f;
        }

        // Forces an immediate camera state update after zeroing damping so the jump takes effect
        // this frame.
        m_Camera.UpdateCameraState(Vector3.up, Time.deltaTime);
        prevValueCached = true;
      }
      else if (!instantSet && prevValueCached)
      {
        m_Dolly.m_XDamping = xDamp;
        m_Dolly.m_YDamping = yDamp;
        m_Dolly.m_ZDamping = zDamp;

        if (m_Composer)
        {
          m_Composer.m_HorizontalDamping = aimHorizDamp;
          m_Composer.m_VerticalDamping = aimVertDamp;
        }

        prevValueCached = false;
      }
      m_Dolly.m_PathPosition = m_Dolly.m_PositionUnits == CinemachinePathBase.PositionUnits.Normalized ? m_DollyPathPerc : m_DollyPathPerc * m_DollyPath.MaxPos;
    }

    // --------------------------------------------------------------
    // Function:   ResetDampening
    // Purpose:    Reset damping settings
    // Parameters: N/A
    // Returns:    void
    // --------------------------------------------------------------
    public void ResetDampening()
    {
      // Restores only the body damping; composer aim damping stays as last set until a non-instant
      // SetDollyTrackPerc.
      if (prevValueCached)
      {
        m_Dolly.m_XDamping = xDamp;
        m_Dolly.m_YDamping = yDamp;
        m_Dolly.m_ZDamping = zDamp;

        prevValueCached = false;
      }
    }
    #endregion

    #region helper functions
    #region keyvalue repair
    // --------------------------------------------------------------
    // Function:   GetKeyframeIndex
    // Purpose:    gets the index of the keyframe for a supplied game path position
    // Parameters: float gamePathTime, out int i
    // Returns:    bool
    // --------------------------------------------------------------
    public bool GetKeyframeIndex(float gamePathTime, out int i)
    {
      // Assumes keyframes sorted by gamePathTime: the scan stops at the first larger time. Returns
      // -1 when progress is beyond every key.
      var count = keyframes.Count;
      for (i = 0; i < count; ++i)
      {
        if (keyframes[i].gamePathTime == gamePathTime)
        {
          return true;
        }
        else if (keyframes[i].gamePathTime > gamePathTime)
        {
          return false;
        }
      }

      i = -1;
      return false;
    }
    // --------------------------------------------------------------
    // Function:   PreviousKeyTime
    // Purpose:    gets the previous keyframe time relative to the supplied game path position
    // Parameters: float gamePathTime
    // Returns:    float
    // --------------------------------------------------------------
    public float PreviousKeyTime(float gamePathTime)
    {
      var count = keyframes.Count;
      for (int i = 0; i < count; ++i)
      {
        if (keyframes[i].gamePathTime >= gamePathTime)
        {
          // Before the first key, or with no keys, 0 is returned as the previous time.
          return i > 0 ? keyframes[i-1].gamePathTime : 0.0f;
        }
      }
      return 0.0f;
    }
    // --------------------------------------------------------------
    // Function:   NextKeyTime
    // Purpose:    gets the next key frame time relative to the supplied game path position
    // Parameters: float gamePathTime
    // Returns:    float
    // --------------------------------------------------------------
    public float NextKeyTime(float gamePathTime)
    {
      var count = keyframes.Count;
      for (int i = 0; i < count; ++i)
      {
        if (keyframes[i].gamePathTime > gamePathTime)
        {
          return keyframes[i].gamePathTime;
        }
      }
      // Past the last key, 1 is returned as the next time.
      return 1.0f;
    }
    // --------------------------------------------------------------
    // Function:   GetInterpolatedValue
    // Purpose:    gets the interpolated key frame time relative to the supplied game path positions
    // Parameters: float value
    // Returns:    Keyframe
    // --------------------------------------------------------------
    public Keyframe GetInterpolatedValue(float value)
    {
      // If progress lies beyond the last key, no branch matches and the last key's dollyTrackPerc is used.
      var count = keyframes.Count;
      var keyframe = new Keyframe{gamePathTime = value, dollyTrackPerc = count > 0 ? keyframes[count-1].dollyTrackPerc : 0.0f};
      for (int i = 0; i < count; ++i)
      {
        if (keyframes[i].gamePathTime == value && i == 0)
        {
          keyframe.dollyTrackPerc = keyframes[i].gamePathTime;
          break;
        }
        else if (keyframes[i].gamePathTime >= value && i != 0)
        {
          // Two keys with the same gamePathTime give a zero divisor here.
          float proportion = (value - keyframes[i-1].gamePathTime) / (keyframes[i].gamePathTime - keyframes[i-1].gamePathTime);
          keyframe.dollyTrackPerc = Mathf.Lerp(keyframes[i-1].dollyTrackPerc, keyframes[i].dollyTrackPerc, proportion);
          break;
        }
      }
      return keyframe;
    }
    #endregion
    // --------------------------------------------------------------
    // Function:   ResetCamera
    // Purpose:    deactivates then reactivates secondary camera to reset
    // Parameters: N/A
    // Returns:    void
    // --------------------------------------------------------------
    public void ResetCamera()
    {
      // Toggling the camera off and on makes Cinemachine rebuild its state.
      m_Camera.enabled = false;
      m_Camera.enabled = true;
    }

    #endregion
  }

}
