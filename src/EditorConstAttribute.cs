/*
 * Data-free field attribute that may be applied more than once.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
public class EditorConstAttribute : PropertyAttribute {
    public EditorConstAttribute() {
    }
}
