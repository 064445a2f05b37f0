/*
 * Data-free marker attribute for fields and properties, declared as inherited.
 */
using System;
using UnityEngine;

namespace brivatia
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
    public class ToolbarAttribute : PropertyAttribute
    {
        public ToolbarAttribute()
        {
        }
    }
}
