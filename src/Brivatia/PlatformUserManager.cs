/*
 * Holds the main user. The base setup does nothing and HasValidUser always returns false, so
 * subclasses provide both. FreeUser lets the user clean up before clearing the reference.
 */
using UnityEngine;

namespace brivatia
{
    public class PlatformUserManager : MonoBehaviour
    {
        protected PlatformUser _mainUser;
        public virtual void SetUpMainUser()
        {

        }
        public PlatformUser GetMainUser()
        {
            return _mainUser;
        }
        public virtual bool HasValidUser()
        {
            return false;
        }
        public void FreeUser()
        {
            if (_mainUser != null)
            {
                _mainUser.DestroyUser();
                _mainUser = null;
            }
        }
    }
}
