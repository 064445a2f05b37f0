/*
 * Holding state that returns nextState once the base tag-sync wait ends, or immediately when
 * syncing is off.
 */
using UnityEngine;

namespace brivatia
{
    public class StateCharacterSync : StateCharacterBase
    {
        public StateCharacterBase nextState;

        public override StateBase OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            if (IsWaitingToAnimSync == false)
            {
                return (nextState);
            }

            return (null);
        }
    }
}
