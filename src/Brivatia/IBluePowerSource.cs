/*
 * Contract for a power source reporting its charged state and owner GameObject.
 */
using UnityEngine;

namespace brivatia
{
    public interface IBluePowerSource
    {
        bool IsCharged();

        GameObject Owner();
    }
}
