using System;

namespace ExtendedMonoBehaviourSearchAttribute
{
    /// <summary>
    /// Tags a script with the person who owns it, for searching scripts by owner in the editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class AScriptShouldLiveHereAttribute : Attribute
    {
        public readonly string owner;

        public AScriptShouldLiveHereAttribute(string owner)
        {
            this.owner = owner;
        }
    }
}
