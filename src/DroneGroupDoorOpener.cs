/*
 * Each frame, finds the share of drones inside the activation zone and passes it to every
 * receiver, so receivers get a value from 0 to 1 on every frame, not only when it changes.
 */
using UnityEngine;

[ExtendedMonoBehaviourSearchAttribute.AScriptShouldLiveHere( "JohnW" )]
public class DroneGroupDoorOpener : MonoBehaviour
{
    [SerializeField]
    DroneFollowLight[] drones = default;
    [SerializeField]
    ZoneBase activationZone;
    [SerializeField]
    [Space]
    SceneCommunicatorReceiver[] receivers;

    void Update()
    {
        float percentIn = 0;
        int droneLength = drones.Length;
        // Each drone inside adds 1/n; for example, 4 drones with 3 inside gives 0.75. With no
        // drones the loop never runs and the share stays 0.
        float part = 1f / droneLength;
        for (int c = 0; c < droneLength; c++)
        {
            if (activationZone.IsInside(drones[c].transform.position))
            {
                percentIn += part;
            }
        }

        int receiversLength = receivers.Length;
        for (int i = 0; i < receiversLength; i++)
        {
            receivers[i].OnReceive(percentIn);
        }
    }

    bool AllIn()
    {
        for (int i = drones.Length, c = 0; c < i; c++)
        {
            if (activationZone.IsInside(drones[c].transform.position) == false)
            {
                return false;
            }
        }

        return true;
    }
}
