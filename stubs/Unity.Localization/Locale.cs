// Stands in for the Unity Localization package (UnityEngine.Localization.Locale, LocaleIdentifier): a language,
// named by its code.
namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        private readonly string m_Code;

        public LocaleIdentifier(string code)
        {
            m_Code = code;
        }

        public string Code
        {
            get { return m_Code; }
        }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }

        internal static Locale CreateLocale(string code)
        {
            Locale locale = CreateInstance<Locale>();
            locale.Identifier = new LocaleIdentifier(code);
            locale.name = code;
            return locale;
        }
    }
}
