using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// POISensor class represents a sensor that detects points of interest (POI) in the game world.
    /// </summary>
    public class POISensor : MonoBehaviour
    {
    }
}
