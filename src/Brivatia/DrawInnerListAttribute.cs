using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Marks a DefaultValueList field whose inner list the inspector draws directly.
    /// </summary>
    public class DrawInnerListAttribute : PropertyAttribute
    {
    }
}
