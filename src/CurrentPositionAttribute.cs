/*
 * Data-free field attribute that may be applied only once per field.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class CurrentPositionAttribute : PropertyAttribute {
    public CurrentPositionAttribute() {
    }
}
