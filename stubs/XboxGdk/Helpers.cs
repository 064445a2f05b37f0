// Stands in for the Microsoft GDK Unity sample helpers (Microsoft.Xbox.Gdk.Helpers): no Xbox service is reached,
// no user is signed in, so an achievement request does nothing.

namespace Microsoft.Xbox.Gdk
{
    public static class Helpers
    {
        /// <summary>Would ask the achievements service to unlock the achievement; without a signed-in user it does nothing.</summary>
        public static void UnlockAchievement(string achievementId)
        {
        }
    }
}
