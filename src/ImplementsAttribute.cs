/*
 * Attribute storing a Type for a field, property or struct; several may be stacked on one member.
 */
using System;
using UnityEngine;

[AttributeUsage((AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct), Inherited = true, AllowMultiple = true)]
public class ImplementsAttribute : PropertyAttribute {

    public Type implements;

    public ImplementsAttribute(Type implements) {
        this.implements = implements;
    }
}
