/*
 * Data-free marker attribute for fields, properties, structs and classes, declared as inherited.
 */
using System;
using UnityEngine;

namespace brivatia
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct | AttributeTargets.Class, Inherited = true)]
    public class ToggleButtonAttribute : PropertyAttribute
    {
        public ToggleButtonAttribute()
        {
        }
    }
}
