using UnityEngine;

/// <summary>
/// Marks a field with the kind of value it holds: float, vector or color.
/// </summary>
public class VFXVolumeMixerPropertyAttribute : PropertyAttribute
{
    public PropertyType type;
    
    public VFXVolumeMixerPropertyAttribute(PropertyType type)
    {
        this.type = type;
    }
    
    public enum PropertyType
    {
        Float,
        Vector,
        Color,
    }
}
