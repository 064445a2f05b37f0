/*
 * Field attribute carrying a button label and a method name, plus flags for runtime and editor
 * activity; several can be stacked on one field.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true )]
public class TestButtonAttribute : PropertyAttribute {

	public string buttonLabel;
	public string methodName;
	public bool isActiveAtRuntime = true;
	public bool isActiveInEditor = true;
	
	public TestButtonAttribute(string buttonLabel, string methodName, int order = 1) {
		this.buttonLabel = buttonLabel;
		this.methodName  = methodName;
		// order comes from PropertyAttribute and sets the drawing order among the attributes on a
		// field.
		this.order       = order;
	}
}
