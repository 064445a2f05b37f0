using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// This transmitter is for finding the height (y pos)of the player along
    /// the ladder route relative to the ladder GameObject it is attached to.
    /// Uses the ShapeCuboid to measure the current ladder route.
    /// </summary>
    public class LadderHeightTransmitter : SceneCommunicatorTransmitter
    {
        [SerializeField]
        private ShapeCuboid ladderShape;
        
        private void Update()
        {
            float zeroOnePos;
            float upLimit;
            float currentUpPos;

            if (AppManagerSomerville.IsGameAndMainPlayerReady == false)
            {
                return;
            }

            var playerPos = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            // Nothing is sent while the player is outside the ladder volume, so receivers keep the
            // last value sent from inside.
            if (!ladderShape.IsInside(playerPos))
            {
                return;
            }
            
            // The cuboid's height is taken from its local scale, so this assumes the shape has no
            // scaled parent and a unit-sized base.
            upLimit = ladderShape.transform.localScale.y * 0.5f;
            currentUpPos = ladderShape.transform.position.y;
            // Example: a cuboid centred at y 5 with scale 4 maps y 3 to 0, y 5 to 0.5 and y 7 to
            // 1.
            zeroOnePos = Mathf.InverseLerp(currentUpPos - upLimit, currentUpPos + upLimit, playerPos.y);
            OnTransmit(zeroOnePos);
        }

        private void Reset()
        {
            ladderShape = GetComponentInChildren<ShapeCuboid>();
        }

    }
}
