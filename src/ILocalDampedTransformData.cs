using UnityEngine;
using UnityEngine.Animations.Rigging;

/// <summary>
/// Data needed by a local damped transform constraint; the damping values are given as property
/// names, not values.
/// </summary>
public interface ILocalDampedTransformData {

    Transform constrainedObject { get; }

    Transform sourceObject { get; }

    /// <summary>
    /// The parent object of this transform.
    /// Returns the parent specified by the sourceObject.
    /// </summary>
    Transform parentObject { get; }

    /// <summary>
    /// Whether to maintain aim towards the source transform.
    /// </summary>
    bool maintainAim { get; }

    /// <summary>
    /// Controls the damping of the constrained object position, in local space.
    /// An exponential fall-off formula is used to smoothly update the source object position.
    /// A value of 0 will copy the source object's position instantaneously.
    /// </summary>
    string dampPositionFloatProperty { get; }

    /// <summary>
    /// Controls the damping of the constrained object rotation, in local space.
    /// An exponential fall-off formula is used to smoothly update the source object rotation.
    /// A value of 0 will copy the source object's rotation instantaneously.
    /// </summary>
    string dampRotationFloatProperty { get; }
}
