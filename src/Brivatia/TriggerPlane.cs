/*
 * Fires trigger components when the current player crosses the vertical plane at this object's x
 * position, in the direction chosen by type. Each frame it compares the player's side of the plane
 * with the side recorded on the previous frame. The first frame with a player only records the
 * position.
 */
using UnityEngine;

namespace brivatia
{
    public class TriggerPlane : TriggerBase
    {
        public enum eType
        {
            TriggerBothWays,
            TriggerOnPassLeftToRight,
            TriggerOnPassRightToLeft
        };

        public eType type = eType.TriggerOnPassLeftToRight;

        bool hasValidLastPosition;
        Vector3 lastPosition;
        void Update()
        {
            if (AppManagerSomerville.IsGameReady == false)
                return;

            Vector3 currentPosition;
            if (GetTargetPosition(out currentPosition))
            {
                if (hasValidLastPosition)
                {
                    // A side flag is true when x is greater than the plane's x; an equal x counts
                    // as false. Example with the plane at x 5: moving from 4.9 to 5.1 makes the
                    // last flag false and the current flag true, which fires for
                    // TriggerOnPassLeftToRight and TriggerBothWays.
                    bool isLastLeft = (lastPosition.x - transform.position.x) > 0;
                    bool isCurrentLeft = (currentPosition.x - transform.position.x) > 0;
                    if (type == eType.TriggerBothWays)
                    {
                        if(isLastLeft != isCurrentLeft)
                        {
                            DoTriggerComponents();
                        }
                    }else if(type == eType.TriggerOnPassLeftToRight)
                    {
                        if (!isLastLeft && isCurrentLeft)
                        {
                            DoTriggerComponents();
                        }
                    }else if(type == eType.TriggerOnPassRightToLeft)
                    {
                        if (isLastLeft && !isCurrentLeft)
                        {
                            DoTriggerComponents();
                        }
                    }
                }
                // Frames without a player keep the old position, so a crossing made during the gap
                // fires when the player returns.
                lastPosition = currentPosition;
                hasValidLastPosition = true;
            }
        }

        bool GetTargetPosition(out Vector3 position)
        {
            if(AppManagerSomerville.IsInUse)
            if (AppManagerSomerville.singleton.gameSettings.currentPlayerTransform)
            {
                position = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position;
                return true;
            }
            position = Vector3.zero;
            return false;
        }
    }
}
