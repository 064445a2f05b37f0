/*
 * Attribute data that names a source member and says how to compare it. The forms are a bare name,
 * an int to equal, an inclusive range, or a chosen Comparer with an optional int. isInt is false
 * only for the bare-name form, which leaves comparer at its default, Equals.
 */
using System;
using UnityEngine;
using System.Collections;

[AttributeUsage((AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct | AttributeTargets.Class), Inherited = true)]
public class ConditionalHideAttribute : PropertyAttribute {
	public string ConditionalSourceField { get; private set; }
	public bool HideInInspector = true, Inverse = false;

    public int targetValue { get; private set; }
    public bool isInt { get; private set; }
    public bool NonDataProperty = false;

    public Vector2Int targetRange { get; private set; } 

    public Comparer comparer;

    public enum Comparer { Equals, NotEqual, GreaterThan, SmallerThan, IsNotNull, IsNull, InRange }

    public ConditionalHideAttribute(string conditionalSourceField) {
        ConditionalSourceField = conditionalSourceField;
        isInt = false;
    }

    public ConditionalHideAttribute(string conditionalSourceField, int targetValue) {
        ConditionalSourceField = conditionalSourceField;
        this.targetValue = targetValue;
        this.comparer = Comparer.Equals;
        isInt = true;
    }

    /// <summary>
    /// Stores x = minInclusive and y = maxInclusive, so (2, 5) describes the values 2 through 5.
    /// </summary>
    public ConditionalHideAttribute(string conditionalSourceField, int minInclusive, int maxInclusive) {
        ConditionalSourceField = conditionalSourceField;
        this.targetRange = new Vector2Int(minInclusive, maxInclusive);
        this.comparer = Comparer.InRange;
        isInt = true;
    }

    public ConditionalHideAttribute(string conditionalSourceField, Comparer comparer, int targetValue)
    {
        ConditionalSourceField = conditionalSourceField;
        this.targetValue = targetValue;
        this.comparer = comparer;
        isInt = true;
    }

    /// <summary>
    /// Suited to comparers such as IsNull or IsNotNull that need no operand; targetValue is fixed
    /// at 0 and isInt is still true.
    /// </summary>
    public ConditionalHideAttribute(string conditionalSourceField, Comparer comparer)
    {
        ConditionalSourceField = conditionalSourceField;
        this.comparer = comparer;
        isInt = true;
        targetValue = 0;
    }
}
