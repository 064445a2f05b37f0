/*
 * Data-free PropertyAttribute that may be applied several times to fields, properties or structs.
 */
using System;
using UnityEngine;

[AttributeUsage((AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct), Inherited = true, AllowMultiple = true)]
public class ChromagramAttribute : PropertyAttribute {
    public ChromagramAttribute() {
    }
}
