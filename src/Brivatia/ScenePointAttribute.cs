using System;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Custom attribute that can be used to annotate Vector3's as Inspector Puzzle Point Variables.
    /// Attributing your Vector3 variable with ScenePoint attribute means that the variable will have a scene based widget
    /// added to allow you to position the variable as required.
    /// 
    /// usage: [ScenePoint(Space.Self)] public Vector3 _myPosVar;
    /// usage: [ScenePoint(transformReference, true)] public Vector3 _myPosVar;
    /// NB: field has to be a Vector3 type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct, Inherited = true, AllowMultiple = true)]
    public class ScenePointAttribute : PropertyAttribute
    {
        /// <summary>
        /// Stays null when the space-only constructor is used, so readers must allow for a missing
        /// origin.
        /// </summary>
        public Transform origin;
        public Space space;
        public bool displayByDefault;

        /// <summary>
        /// Defaults to world space with the widget hidden until asked for.
        /// </summary>
        public ScenePointAttribute(Space space = Space.World, bool displayByDefault = false)
        {
            this.space = space;
            this.displayByDefault = displayByDefault;
        }

        /// <summary>
        /// A given origin always forces Self space, whatever space the point would otherwise use.
        /// </summary>
        public ScenePointAttribute(Transform origin, bool displayByDefault = false)
        {
            this.space = Space.Self;
            this.origin = origin;
            this.displayByDefault = displayByDefault;
        }
    }
}
