/*
 * Tracks how the required ShapeCuboid moves each frame and turns it to face that movement, rotated
 * a further 90 degrees about y. The last movement vector is exposed as FlightPathFrameDiff. The
 * player is kept inactive until the area has first moved.
 */
using UnityEngine;

[RequireComponent(typeof(ShapeCuboid))]
public class FlightGuide : MonoBehaviour {
    // connect any 3D flight guide (animated or animatronic) onto the flight path
    public Animator m_FlightGuideAnimator;

    public ShapeCuboid Area
    {
        get;
        set;
    }

    public Vector3 FlightPathFrameDiff { get { return m_LookDir; } }

    public bool FightPathMovedThisFrame
    {
        get;
        set;
    }

    private Vector3 m_PrevAreaPos = Vector3.zero;

    private Vector3 m_LookDir = Vector3.zero;

    void Awake() {
        Area = GetComponent<ShapeCuboid>();
        m_PrevAreaPos = Area.transform.position;
    }

    void LateUpdate() {
        EntityPlayer player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity();
        
        FightPathMovedThisFrame = false;

        if(player) {
            player.gameObject.SetActive(FlightPathFrameDiff.sqrMagnitude > 0.0f);

            m_FlightGuideAnimator.SetBool("start", true);

            Vector3 dir = Area.transform.position - m_PrevAreaPos;
            // Moves with a squared length up to 0.001, about 0.03 units, are ignored, so the last
            // real direction and the previous position are kept.
            if(dir.sqrMagnitude > 0.001f) {
                m_LookDir = dir;

                Area.transform.rotation = Quaternion.LookRotation(FlightPathFrameDiff.normalized);
                Area.transform.rotation *= Quaternion.Euler(0.0f, 90.0f, 0.0f);
                m_PrevAreaPos = Area.transform.position;

                FightPathMovedThisFrame = true;
            }
        }
    }
}
