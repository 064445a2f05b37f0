// Stands in for the Unity Localization package (UnityEngine.Localization.LocalizedString and the entry reference
// of UnityEngine.Localization.Tables): no string table is loaded, so the localized text of a string is its entry
// key as given.
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public class LocalizedString
    {
        public TableEntryReference TableEntryReference { get; set; }

        public string GetLocalizedString()
        {
            return TableEntryReference.Key ?? string.Empty;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableEntryReference
    {
        private string m_Key;

        public string Key
        {
            get { return m_Key; }
        }

        public static implicit operator TableEntryReference(string key)
        {
            TableEntryReference reference = default(TableEntryReference);
            reference.m_Key = key;
            return reference;
        }
    }
}
