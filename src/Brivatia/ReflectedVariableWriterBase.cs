/*
 * Each Update reads a float from a named member of sourceObject through ReflectionUtils, scales
 * it, optionally negates and clamps it, and writes it to a named member of targetObject. Nothing
 * is written when either object is missing or the read fails.
 */
using System;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	///<para> Transfers one value to another. These values are anything we can read and write with the ReflectionUtils</para>
	/// </summary>
	public class ReflectedVariableWriterBase : MonoBehaviour
	{
		[Header("Source")]
		public UnityEngine.Object sourceObject;
		public string variableNameSource = "unused";
		
		
		[Header("Use these settings if you need to scale, flip or clamp the value before we send it to target")]
		public float scale = 1f;
		public bool negateValue = false;
		public bool clampAtZero = true;

		[Header("Target")]
		public UnityEngine.Object targetObject;
		public string variableNameTarget = "unused";

		public virtual bool IsActive { get {return true;}}

		public virtual bool GetSourceValue(out float value)
		{
			return ReflectionUtils.GetAsFloat(sourceObject, variableNameSource, out value);
		}
		
		public virtual bool GetTargetValue(out float value)
		{
			return ReflectionUtils.GetAsFloat(targetObject, variableNameTarget, out value);
		}

		/// <summary>
		/// Scaling comes before negation and the zero clamp. With scale 2 and negateValue set, 3
		/// becomes -6, which clampAtZero then raises to 0.
		/// </summary>
		public float ConvertSourceToTargetValue(float value)
		{
			value *= scale;
			if(negateValue) value *= -1;

			if(clampAtZero && value < 0f) value = 0f;

			return value;
		}

		void Update()
		{
			OnUpdate(Time.deltaTime);
		}

		protected virtual void OnUpdate(float elapsed)
		{
			float value;
			if(sourceObject && targetObject && GetSourceValue(out value))
			{
				value = ConvertSourceToTargetValue(value);
				ReflectionUtils.SetAsFloat(targetObject, variableNameTarget, value);
			}
		}
	}
}
