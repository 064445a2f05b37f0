/*
 * Reads and writes one public float field or property, picked by a name string, on an owner object
 * or on the components of the GameObject that owner resolves to. variableName holds the member
 * name followed by a [prop] or [field] tag. The tag decides whether GetAsFloat and SetAsFloat
 * search properties or fields, and VanillaName strips it off for the reflection lookup. Each
 * successful access records the member and owner name for DisplayName. The listing methods build
 * tagged names to choose from, and Update passes the frame time to the overridable OnUpdate, in
 * edit mode as well as in play.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using UnityEngine;

namespace brivatia
{
	[ExecuteInEditMode]
	/// <summary>
	///<para> For finding Properties and fields via reflection for live editing and tuning</para>
	/// </summary>
	public class ReflectedVariable : MonoBehaviour
	{
		/// <summary>
		/// Member name plus a [prop] or [field] tag, for example "speed[field]". With neither tag,
		/// reads return 0 and writes do nothing.
		/// </summary>
		public string variableName = "unused";
		/// <summary>
		/// Not applied in this class; ReflectedVariableGraph multiplies each sampled value by it.
		/// </summary>
		public float scale = 1f;
		public UnityEngine.Object owner = null;
		public virtual UnityEngine.Object OwnerObject { get { return owner; } }
		/// <summary>
		/// Set to "name-owner" after each successful read or write, and keeps its initial text
		/// until then.
		/// </summary>
		string lastFullNameUsed = "unused";

		/// <summary>
		/// Static members match too, and reflection ignores the target object when reading or
		/// writing them.
		/// </summary>
		private BindingFlags bindingFlags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;

		const string propertyPrefix = "[prop]";
		const string fieldPrefix = "[field]";



		/// <summary>
		/// Returns null when there is no owner or it does not resolve to a Transform; the lookups
		/// then search the owner's own type, or this component's type when there is no owner.
		/// </summary>
		public GameObject ResolveOwningGameObject()
		{
			if(OwnerObject)
			{
				Transform transform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<Transform>(OwnerObject, false);
				if( !transform) return null;
				return transform.gameObject;
			}
			return null;
		}

		public bool IsKnownType(System.Type type)
		{
			// Only float counts, which matches the float-only checks in GetAsFloat and SetAsFloat.
			return type == typeof(float);
		}

		public List<PropertyInfo> FindAllProperties()
		{
			var propertyInfos = new List<PropertyInfo>();
			// With no owner the list stays empty, even though the lookups below then fall back to
			// this component's own type.
			if(OwnerObject)
			{
				GameObject go = ResolveOwningGameObject();
                if (go != null)
                {
                    // Members of every component are appended in order, so a name that two
                    // components declare appears twice.
                    var components = go.GetComponents<Component>();
                    foreach (var item in components)
                    {
                        var pInfo = item.GetType().GetProperties(bindingFlags);
                        if (pInfo != null) propertyInfos.AddRange(pInfo);
                    }
                }
                else
                {
                    var pInfo = OwnerObject.GetType().GetProperties(bindingFlags);
                    if (pInfo != null) propertyInfos.AddRange(pInfo);
                }
			}

			return propertyInfos;
		}

		public List<FieldInfo> FindAllFields()
		{
			var fieldInfos = new List<FieldInfo>();
            if (OwnerObject)
            {
                GameObject go = ResolveOwningGameObject();
                if (go != null)
                {
                    var components = go.GetComponents<Component>();
                    foreach (var item in components)
                    {
                        var pInfo = item.GetType().GetFields(bindingFlags);
                        if (pInfo != null) fieldInfos.AddRange(pInfo);
                    }
                }
                else
                {
                    var pInfo = OwnerObject.GetType().GetFields(bindingFlags);
                    if (pInfo != null) fieldInfos.AddRange(pInfo);
                }
            }

			return fieldInfos;
		}

		public List<string> FindAllPropertiesAndFieldsAsStrings(bool excludeUnknown = true)
		{
			var strings = new List<string>();
			foreach(var item in FindAllProperties())
			{
                if (excludeUnknown)
                {
                    if (!IsKnownType(item.PropertyType)) continue;
                }
				// Name first, tag second: "speed" becomes "speed[prop]", the form that
				// variableName stores.
				strings.Add(AddCodeString(item.Name, propertyPrefix));
			}
			foreach(var item in FindAllFields())
			{
                if (excludeUnknown)
                {
                    if (!IsKnownType(item.FieldType)) continue;
                }
                strings.Add(AddCodeString(item.Name, fieldPrefix));
			}

			return strings;
		}

		/// <summary>
		/// The first component, in GetComponents order, that declares the name wins. Without an
		/// owning GameObject the search covers OwnerObject's type, or this object's own type when
		/// there is no owner.
		/// </summary>
		PropertyInfo FindPropertyInfo(string name, out UnityEngine.Object OwnerObject)
		{
			GameObject go = ResolveOwningGameObject();
			if (go != null)
			{
				var components = go.GetComponents<Component>();

                foreach (var item in components)
                {
					var prop = item.GetType().GetProperty(name, bindingFlags);
                    if (prop != null)
					{
						OwnerObject = item;
						return prop;
					}
                }
			}
            else
            {
                // The "this." prefix picks the class property, because the bare name refers to the
                // out parameter.
                UnityEngine.Object target = this.OwnerObject ? this.OwnerObject : this;
                var property = target.GetType().GetProperty(name, bindingFlags);
                if (property != null)
                {
					OwnerObject = target;
					return property;

                }
            }

            OwnerObject = null;
            return null;
		}

		FieldInfo FindFieldInfo(string name, out UnityEngine.Object OwnerObject)
		{
			GameObject go = ResolveOwningGameObject();
			if (go != null)
			{
				var components = go.GetComponents<Component>();
                foreach (var item in components)
                {
                    var field = item.GetType().GetField(name, bindingFlags);
                    if (field != null)
					{
						OwnerObject = item;
						return field;
					}
                }
			}
            else
            {
                UnityEngine.Object target = this.OwnerObject ? this.OwnerObject : this;
                var field = target.GetType().GetField(name, bindingFlags);
                if (field != null)
                {
					OwnerObject = target;
					return field;
                }
            }

            OwnerObject = null;
            return null;
		}

		public string DisplayName()
		{
			return lastFullNameUsed;
		}

		public string VanillaName()
		{
			// Removes every tag occurrence, so "speed[field]" gives "speed".
			return variableName.Replace(propertyPrefix, "").Replace(fieldPrefix, "");
		}
		
		string AddCodeString(string name, string code)
		{
			return string.Format("{0}{1}", name, code);
		}

		void UpdateLastFullNameUsed(string OwnerObjectName)
		{
			// "speed" read from an object named Player gives "speed-Player".
			lastFullNameUsed = VanillaName() + "-" + OwnerObjectName;
		}

		public float GetAsFloat(bool reportError = false)
		{
			string theVariableName = VanillaName();

			// The property tag is tested first, so a name that contains both tags is treated as a
			// property.
			if (variableName.Contains(propertyPrefix))
			{
				UnityEngine.Object OwnerObject;
				var info = FindPropertyInfo(theVariableName, out OwnerObject);
				if(info != null)
				{
					if (info.PropertyType == typeof(float))
					{
						UpdateLastFullNameUsed(OwnerObject.name);
						// The exact-type check above lets the boxed value be unboxed as float; any
						// other type falls through to 0.
						return (float)info.GetValue(OwnerObject, null);
					}
					else if(reportError)  Debug.Log("type == " + info.PropertyType.ToString());
				}
				else  if(reportError)  Debug.Log("Property " + variableName + " not found.");
			}
			else if(variableName.Contains(fieldPrefix))
			{
				UnityEngine.Object OwnerObject;
				var info = FindFieldInfo(theVariableName, out OwnerObject);
				if(info != null)
				{
					if (info.FieldType == typeof(float))
					{
						UpdateLastFullNameUsed(OwnerObject.name);
						return (float)(info.GetValue(OwnerObject));
					}
					else if(reportError)  Debug.Log("type == " + info.FieldType.ToString());
				}
				else if(reportError)  Debug.Log("Field " + variableName + " not found.");
			}
 
			// 0 is returned for every failure and for a missing tag, so it can't be told apart
			// from a real zero.
			return 0;
		}

		public void SetAsFloat(float value, bool reportError = false)
		{
			string theVariableName = VanillaName();

			if (variableName.Contains(propertyPrefix))
			{
				UnityEngine.Object OwnerObject;
				var info = FindPropertyInfo(theVariableName, out OwnerObject);
				if(info != null)
				{
					if (info.PropertyType == typeof(float))
					{
						UpdateLastFullNameUsed(OwnerObject.name);
						// A write to a member that isn't float is skipped, never converted.
						info.SetValue(OwnerObject, value, null);
					}
					else if(reportError)  Debug.Log("type == " + info.PropertyType.ToString());
				}
				else if(reportError)  Debug.Log("Property " + variableName + " not found.");
			}
			else if(variableName.Contains(fieldPrefix))
			{
				UnityEngine.Object OwnerObject;
				var info = FindFieldInfo(theVariableName, out OwnerObject);
				if(info != null)
				{
					if (info.FieldType == typeof(float))
					{
						UpdateLastFullNameUsed(OwnerObject.name);
						info.SetValue(OwnerObject, value);
					}
					else if(reportError)  Debug.Log("type == " + info.FieldType.ToString());
				}
				else if(reportError)  Debug.Log("Field " + variableName + " not found.");
			}
		}

		void Update()
		{
			// This runs in the editor too, because of ExecuteInEditMode.
			OnUpdate(Time.deltaTime);
		}

		protected virtual void OnUpdate(float elapsed)
		{
			GameObject go = ResolveOwningGameObject();
			// Subclasses call this first. It returns early when there is no owning GameObject and
			// does nothing more here.
			if(null == go) return;
		}
	}
}
