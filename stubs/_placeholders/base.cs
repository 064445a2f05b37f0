// Temporary placeholders of types owned by other parts; removed at merge.
namespace Steamworks
{
    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() { return "english"; }
    }
}
