/*
 * Multi-use attribute recording a Space, World unless given, and whether the direction is
 * displayed by default.
 */
using System;
using UnityEngine;

[AttributeUsage((AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct), Inherited = true, AllowMultiple = true)]
public class DirectionAttribute : PropertyAttribute {
    public Space space;
    public bool displayByDefault;

    public DirectionAttribute(Space space = Space.World, bool displayByDefault = false) {
        this.space = space;
        this.displayByDefault = displayByDefault;
    }
}
