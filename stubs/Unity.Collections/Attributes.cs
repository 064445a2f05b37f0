// Stands in for the Unity engine (Unity.Collections.ReadOnlyAttribute, WriteOnlyAttribute): marks on job fields
// for the safety system; they change nothing here.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteOnlyAttribute : Attribute
    {
    }
}
