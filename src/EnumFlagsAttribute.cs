/*
 * Data-free PropertyAttribute that may only mark fields.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class EnumFlagsAttribute : PropertyAttribute { }
