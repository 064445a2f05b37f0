/*
 * Field-only PropertyAttribute that records an AddTo value, defaulting to AddTo.Self when none is
 * passed.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, Inherited = true)]
public class AddButtonAttribute : PropertyAttribute {
    public AddTo addTo;

    public AddButtonAttribute(AddTo addTo = AddTo.Self) {
        this.addTo = addTo;
    }
}
