using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// A point of interest for cleaner drones. A drone told to examine it (or that picks it from
    /// its group's cleaner targets) either circles it at orbitRadius, within orbitArc centred on
    /// this transform's forward, or goes to investigationPointForDrone; it stays for a random time
    /// in investigationPeriodRange.
    /// </summary>
    public class DronePOIBase : MonoBehaviour
    {
        public enum eStyle
        {
            OrbitInvestigation,
            UseSpecificInvestigationPoint
        }

        [Header("How should a drone investigate this?")]
        public eStyle style = eStyle.OrbitInvestigation;

        [Header("Orbit - how far away, and over which arc (centred on our forward) the drones circle")]
        public float orbitRadius = 2.0f;
        [Range(0.0f, 360.0f)]
        public float orbitArc = 360.0f;

        [Header("Specific point - where the drone goes to investigate")]
        public Transform investigationPointForDrone;

        [Header("How long (seconds, min/max) a drone stays investigating")]
        public Vector2 investigationPeriodRange = new Vector2(3.0f, 6.0f);

        [Header("Optional - what the drone looks at while here (else this object)")]
        public GameObject optionalLookAtTarget;

        /// <summary>
        /// World yaw, in degrees, of the centre of the orbit arc: this transform's forward.
        /// </summary>
        public float GetArcYaw()
        {
            return transform.eulerAngles.y;
        }
    }
}
