// Stands in for the Unity Localization package (UnityEngine.Localization.Settings: LocalizationSettings,
// ILocalesProvider): one locale, English ("en"), is available and selected at first; initialisation is done at
// once. The locale selected is kept and read back.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
    }

    public class LocalizationSettings : ScriptableObject
    {
        private sealed class LocalesProvider : ILocalesProvider
        {
            public List<Locale> Locales { get; } = new List<Locale>();
        }

        private static LocalesProvider s_Locales;
        private static Locale s_SelectedLocale;

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
        {
            get { return new AsyncOperationHandle<LocalizationSettings>(true); }
        }

        public static ILocalesProvider AvailableLocales
        {
            get { return Locales; }
        }

        public static Locale SelectedLocale
        {
            get
            {
                if (s_SelectedLocale == null)
                {
                    s_SelectedLocale = Locales.Locales[0];
                }
                return s_SelectedLocale;
            }
            set { s_SelectedLocale = value; }
        }

        private static LocalesProvider Locales
        {
            get
            {
                if (s_Locales == null)
                {
                    s_Locales = new LocalesProvider();
                    s_Locales.Locales.Add(Locale.CreateLocale("en"));
                }
                return s_Locales;
            }
        }
    }
}
