using UnityEngine;

#if USE_STEAM
using Steamworks;
#endif

namespace brivatia
{
    public class Steam_PlatformUserManager : PlatformUserManager
    {
        public override void SetUpMainUser()
        {
            if (_mainUser == null)
            {
                _mainUser = gameObject.AddComponent<Steam_PlatformUser>();
            }
            _mainUser.SetUpUserQuick(true, true);
        }
        public override bool HasValidUser()
        {
            return _mainUser != null;
        }
    }
}
