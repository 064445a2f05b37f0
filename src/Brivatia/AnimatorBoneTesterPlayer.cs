/*
 * When onlyUpdateOnDecelerate is on and a player character exists, the base tester writes the
 * parameter only once each time the character's speed mode becomes idle. The first idle frame
 * returns true and sets the latch, later idle frames return false, and any non-idle frame clears
 * the latch. Otherwise every frame updates.
 */
using UnityEngine;
namespace brivatia
{
    public class AnimatorBoneTesterPlayer : AnimatorBoneTester
    {
        public bool onlyUpdateOnDecelerate = true;

        bool data_sent = false;
        protected override bool UpdateThisFrame
        {
            get
            {
                if (onlyUpdateOnDecelerate == true && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
                {
                    bool allowUpdate = (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.speedMode == StateDrivenCharacterBase.eSpeedIntend.eIdle);
                    if (data_sent == false && allowUpdate == true)
                    {
                        data_sent = true;
                        return true;
                    }
                    else if (allowUpdate == false)
                        data_sent = false;


                    return false;
                }

                return true;
            }
        }
    }
}
