// Stands in for the Unity Localization package (UnityEngine.Localization.LocalizedString and the table references
// of UnityEngine.Localization.Tables): no string table is loaded, so the localized text of a string is its entry
// key as given.
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public class LocalizedString
    {
        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public TableReference TableReference { get; set; }

        public TableEntryReference TableEntryReference { get; set; }

        public string GetLocalizedString()
        {
            return TableEntryReference.Key ?? string.Empty;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }

        public static implicit operator TableReference(string tableCollectionName)
        {
            TableReference reference = default(TableReference);
            reference.TableCollectionName = tableCollectionName;
            return reference;
        }
    }

    public struct TableEntryReference
    {
        public string Key { get; private set; }

        public static implicit operator TableEntryReference(string key)
        {
            TableEntryReference reference = default(TableEntryReference);
            reference.Key = key;
            return reference;
        }
    }
}
