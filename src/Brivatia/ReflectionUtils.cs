/*
 * Reads and writes float members by name through reflection, either on a Unity object itself or on
 * the first component of a GameObject that declares the member. Member names are encoded as
 * strings with a "[prop]" or "[field]" marker, as FindAllPropertiesAndFieldsAsStrings produces
 * them. GetAsFloat and SetAsFloat use the marker to choose property or field lookup, strip it, and
 * then act on the object that owns the member. Nothing is cached, so every call repeats the
 * reflection scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace brivatia
{
    public class ReflectionUtils : MonoBehaviour
    {
        /// <summary>
        /// Instance members only, public and non-public, so private fields and auto-property
        /// backing fields are found and statics are not.
        /// </summary>
        private static BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Despite the name, AddCodeString appends these markers after the member name, as in
        /// "speed[field]"; lookups only test Contains, so the position doesn't matter.
        /// </summary>
        const string propertyPrefix = "[prop]";
        const string fieldPrefix = "[field]";

        /// <summary>
        /// This is the filter behind excludeUnknown: only float passes, which is also the only type
        /// GetAsFloat and SetAsFloat accept.
        /// </summary>
        public static bool IsKnownType(Type type)
        {
            return type == typeof(float);
        }
        public static List<PropertyInfo> FindAllProperties(UnityEngine.Object owner)
        {
            List<PropertyInfo> list = new List<PropertyInfo>();
            // Exact type check: a GameObject is expanded into all of its components, and any other
            // object, such as a single component, is reflected on directly. owner must not be
            // null, because GetType is called on it.
            if (owner.GetType() == typeof(GameObject))
            {
                GameObject go= (GameObject)owner;
                if (go != null)
                {
                    // Every component is scanned, so the list can hold same-named members from
                    // different components, such as "enabled" from several Behaviours.
                    Component[] vAllComps = go.GetComponents<Component>();
                    foreach (Component component in vAllComps)
                    {
                        PropertyInfo[] props = component.GetType().GetProperties(bindingFlags);
                        if (props != null)
                        {
                            list.AddRange(props);
                        }
                    }
                }
            }
            else
            {
                PropertyInfo[] props = owner.GetType().GetProperties(bindingFlags);
                if (props != null)
                {
                    list.AddRange(props);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the first match in GetComponents order. owner receives the object that actually
        /// holds the member, so GetValue and SetValue target it; on a miss both results are null.
        /// </summary>
        public static PropertyInfo FindPropertyInfo(UnityEngine.Object parent, string name, out UnityEngine.Object owner)
        {
            if (parent.GetType() == typeof(GameObject))
            {
                GameObject go = (GameObject)parent;
                if (go != null)
                {
                    Component[] vAllComps = go.GetComponents<Component>();
                    foreach (Component component in vAllComps)
                    {
                        PropertyInfo vmember = component.GetType().GetProperty(name, bindingFlags);
                        if (vmember != null)
                        {
                            owner = component;
                            return vmember;
                        }
                    }
                }
            }
            else
            {
                PropertyInfo vmember = parent.GetType().GetProperty(name, bindingFlags);
                if (vmember != null)
                {
                    owner = parent;
                    return vmember;
                }
            }
            owner = null;
            return null;
        }

        /// <summary>
        /// Field counterpart of FindAllProperties. With these flags, compiler-generated backing
        /// fields such as "&lt;Speed&gt;k__BackingField" are included.
        /// </summary>
        public static List<FieldInfo> FindAllFields(UnityEngine.Object owner)
        {
            List<FieldInfo> list = new List<FieldInfo>();
            if (owner.GetType() == typeof(GameObject))
            {
                GameObject go = (GameObject)owner;
                if (go != null)
                {
                    Component[] vAllComps = go.GetComponents<Component>();
                    foreach (Component component in vAllComps)
                    {
                        FieldInfo[] fields = component.GetType().GetFields(bindingFlags);
                        if (fields != null)
                        {
                            list.AddRange(fields);
                        }
                    }
                }
            }
            else
            {
                FieldInfo[] fields = owner.GetType().GetFields(bindingFlags);
                if (fields != null)
                {
                    list.AddRange(fields);
                }
            }
            return list;
        }
        /// <summary>
        /// Same first-match order and null-on-miss contract as FindPropertyInfo.
        /// </summary>
        private static FieldInfo FindFieldInfo(UnityEngine.Object parent, string name, out UnityEngine.Object owner)
        {
            if (parent.GetType() == typeof(GameObject))
            {
                GameObject go = (GameObject)parent;
                if (go != null)
                {
                    Component[] vAllComps = go.GetComponents<Component>();
                    foreach (Component component in vAllComps)
                    {
                        FieldInfo vmember = component.GetType().GetField(name, bindingFlags);
                        if (vmember != null)
                        {
                            owner = component;
                            return vmember;
                        }
                    }
                }
            }
            else
            {
                FieldInfo vmember = parent.GetType().GetField(name, bindingFlags);
                if (vmember != null)
                {
                    owner = parent;
                    return vmember;
                }
            }
            owner = null;
            return null;
        }

        
        /// <summary>
        /// Properties are listed before fields. With excludeUnknown, a float auto-property Speed
        /// yields both "Speed[prop]" and "&lt;Speed&gt;k__BackingField[field]".
        /// </summary>
        public static List<string> FindAllPropertiesAndFieldsAsStrings(UnityEngine.Object owner, bool excludeUnknown = true)
        {
            List<string> list = new List<string>();
            List<PropertyInfo> vAllProps = FindAllProperties(owner);
            foreach(PropertyInfo propertyInfo in vAllProps)
            {
                if(!excludeUnknown || IsKnownType(propertyInfo.PropertyType))
                {
                    list.Add(AddCodeString(propertyInfo.Name, propertyPrefix));
                }
            }
            
            List<FieldInfo> vAllFields = FindAllFields(owner);
            foreach (FieldInfo fieldInfo in vAllFields)
            {
                if (!excludeUnknown || IsKnownType(fieldInfo.FieldType))
                {
                    list.Add(AddCodeString(fieldInfo.Name, fieldPrefix));
                }
            }
            return list;
        }

        /// <summary>
        /// Gives the real member name that reflection needs: "speed[field]" becomes "speed".
        /// Backing-field names keep their angle brackets, so they still resolve.
        /// </summary>
        public static string VanillaName(string variableName)
        {
            return variableName.Replace(propertyPrefix, "").Replace(fieldPrefix, "");
        }

        /// <summary>
        /// For display only: "&lt;Speed&gt;k__BackingField[field]" becomes "Speed". The result
        /// carries no marker, so GetAsFloat and SetAsFloat would match neither branch.
        /// </summary>
        public static string HumanName(string variableName)
        {
            return variableName.Replace(propertyPrefix, "").Replace(fieldPrefix, "").Replace("<","").Replace(">k__BackingField", "");
        }
        
        static string AddCodeString(string name, string code)
        {
            return string.Format("{0}{1}", name, code);
        }

        /// <summary>
        /// The property marker is tested first. Returns true with the value only when the member
        /// exists and is exactly float. Every miss or mismatch sets value to 0 and returns false,
        /// and logs only if reportError is set. A name with no marker returns false silently.
        /// </summary>
        public static bool GetAsFloat(UnityEngine.Object item, string variableName, out float value, bool reportError = false)
        {
            string vanillaName = VanillaName(variableName);
            UnityEngine.Object owner;
               
            if (variableName.Contains(propertyPrefix))
            { 
                PropertyInfo vmember = FindPropertyInfo(item, vanillaName, out owner);
                if (vmember != null)
                {
                    var valueType = vmember.PropertyType;
                    if (valueType == typeof(float))
                    {
                        // The value is read from owner, the component that declared the property,
                        // which is not necessarily item.
                        var typedValue = (float)vmember.GetValue(owner, null);
                        value = (float)typedValue;
                        return true;
                    }
                    else if(reportError)
                    {
                        Debug.Log(string.Format("GetAsFloat() type mismatch == {0}", valueType.ToString()));
                    }
                }
                else if(reportError)
                {
                    Debug.Log(string.Format("GetAsFloat() Property {0} not found.", variableName));
                }
            }
            else if (variableName.Contains(fieldPrefix))
            {
                FieldInfo vmember = FindFieldInfo(item, vanillaName, out owner);
                if (vmember != null)
                {
                    var valueType = vmember.FieldType;
                    if (valueType == typeof(float))
                    {
                        var typedValue = (float)vmember.GetValue(owner);
                        value = (float)typedValue;
                        return true;
                    }
                    else if (reportError)
                    {
                        Debug.Log(string.Format("GetAsFloat() type mismatch == {0}", valueType.ToString()));
                    }
                }
                else if (reportError)
                {
                    Debug.Log(string.Format("GetAsFloat() Field {0} not found.", variableName));
                }
            }
            value = 0.0f;
            return false;
        }
        /// <summary>
        /// Uses the same lookup as GetAsFloat and writes only to an exactly-float member. There is
        /// no return value, so callers can't tell whether the write happened.
        /// </summary>
        public static void SetAsFloat(UnityEngine.Object item, string variableName, float value, bool reportError = false)
        {
            string vanillaName = VanillaName(variableName);
            UnityEngine.Object owner;

            
            if (variableName.Contains(propertyPrefix))
            {

                PropertyInfo vmember = FindPropertyInfo(item, vanillaName, out owner);
                if (vmember != null)
                {
                    var valueType = vmember.PropertyType;
                    if (valueType == typeof(float))
                    {
                        // The null index argument marks a non-indexed property; value is boxed for
                        // reflection.
                        vmember.SetValue(owner, value, null);
                    }
                    else if (reportError)
                    {
                        Debug.Log(string.Format("SetAsFloat() type mismatch == {0}", valueType.ToString()));
                    }
                }
                else if(reportError)
                {
                    Debug.Log(string.Format("SetAsFloat() Property {0} not found.", variableName));
                }
            }
            else if (variableName.Contains(fieldPrefix))
            { 
                FieldInfo vmember = FindFieldInfo(item, vanillaName, out owner);
                if (vmember != null)
                {
                    var valueType = vmember.FieldType;
                    if (valueType == typeof(float))
                    {
                        vmember.SetValue(owner, value);
                    }
                    else if (reportError)
                    {
                        Debug.Log(string.Format("SetAsFloat() type mismatch == {0}", valueType.ToString()));
                    }
                }
                else if(reportError)
                {
                    Debug.Log(string.Format("SetAsFloat() Field {0} not found.", variableName));
                }
            }
        }

    }
}
