/*
 * Holds a source field name, one or two integer enum values, and HideInInspector and Inverse flags
 * as data for an Inspector drawer.
 */
using System;
using UnityEngine;

[AttributeUsage((AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct | AttributeTargets.Class), Inherited = true)]
public class ConditionalEnumHideAttribute : PropertyAttribute
{
    public string ConditionalSourceField = "";
    public int EnumValue1;
    public int EnumValue2;
    public bool HideInInspector = false;
    public bool Inverse = false;

    /// <summary>
    /// The single-value form copies the value into EnumValue2 as well, so both constructors fill
    /// both slots.
    /// </summary>
    public ConditionalEnumHideAttribute(string conditionalSourceField, int enumValue1)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.EnumValue1 = enumValue1;
        this.EnumValue2 = enumValue1;
    }

    public ConditionalEnumHideAttribute(string conditionalSourceField, int enumValue1, int enumValue2)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.EnumValue1 = enumValue1;
        this.EnumValue2 = enumValue2;
    }
}
