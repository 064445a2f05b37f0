/*
 * Dissolves the player's sediment coat while this beam reaches them. Each frame it checks that a
 * coat is active, the player is inside the zone, and a line to a point one unit above the player
 * is unobstructed; if so, the coat's Dissolve gets frame time scaled by dissolveSpeed. When a
 * check fails after dissolving began, StopDissolving is called once.
 */
using UnityEngine;

#pragma warning disable 1591

namespace brivatia
{
    public class DissolveSedimentBeam : MonoBehaviour
    {
        [SerializeField] private float dissolveSpeed = 1;
        [SerializeField] private ZoneBase zone;
        [SerializeField] private Shape shape;
        [SerializeField] private LayerMask canBlockBeam;

        private bool dissolving;

        private void Update ()
        {
            if (SedimentCoat.isActive && zone.IsInside (AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position) && CanReachPlayer (AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position + Vector3.up))
            {
                SedimentCoat.instance.Dissolve (Time.deltaTime * dissolveSpeed);
                dissolving = true;
            }
            else if (dissolving)
            {
                SedimentCoat.instance.StopDissolving ();
                dissolving = false;
            }
        }

        private bool CanReachPlayer (Vector3 playerPos)
        {
            // A cone is traced from this object, while a box is traced straight down from this
            // object's height above the player.
            Vector3 start = shape == Shape.Cone ? transform.position : new Vector3 (playerPos.x, transform.position.y, playerPos.z);

            return !Physics.Linecast (start, playerPos, (int) canBlockBeam);
        }

        private enum Shape
        {
            Cone,
            Box
        }
    }
}
