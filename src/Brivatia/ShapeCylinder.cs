using UnityEngine;

namespace brivatia
{
  [AddComponentMenu("brivatia/Shapes/ShapeCylinder")]
  /// <summary>
  /// A general purpose and high performance class which describes a cylinder in terms of its position and size.
  /// </summary>
  public class ShapeCylinder : ShapePrimitive
  {
    float radius
    {
      get
      {
        // Scale x is used as the radius itself, not a diameter, and scale z plays no part.
        return transform.localScale.x;
      }
    }

    float height
    {
      get
      {
        return transform.localScale.y;
      }
    }

    #region Base class overrides

    public override void DoDebugDrawShape(Color colour)
    {
      base.DoDebugDrawShape(colour);

      Vector3 halfHeight = height / 2f * transform.up;
      DebugManager.DrawCircle(transform.up, transform.position + halfHeight, radius, 12, colour, 0f, true, debugDotWireframeLines);
      DebugManager.DrawCircle(transform.up, transform.position - halfHeight, radius, 12, colour, 0f, true, debugDotWireframeLines);

      // The side lines are set at right angles to both the camera view and the cylinder axis, so
      // they show the outline seen from Camera.current; this needs a current camera.
      Vector3 sideBitLine = Vector3.Cross(transform.position - Camera.current.transform.position, transform.up).normalized * radius;
      DebugManager.DrawLine(transform.position + halfHeight + sideBitLine, transform.position - halfHeight + sideBitLine, colour, debugDotWireframeLines);
      DebugManager.DrawLine(transform.position + halfHeight - sideBitLine, transform.position - halfHeight - sideBitLine, colour, debugDotWireframeLines);
    }

    public override bool IsInside(Vector3 position, bool isDebug = false)
    {
      base.IsInside(position, isDebug);

      Vector3 basePoint = transform.position - this.transform.up * height / 2;
      Vector3 peakPoint = transform.position + this.transform.up * height / 2;
      // The axis points from peak to base and its length equals height, so the dot product runs
      // from 0 at the base cap to height² at the peak cap.
      Vector3 axis = basePoint - peakPoint;
      Vector3 toTest = basePoint - position;
      float dot = Vector3.Dot(toTest, axis);
      float axisSquareLength = height * height;

      if (dot < 0 || dot > axisSquareLength)
        return false;

      // Squared distance from the axis, found as |v|² − (v·a)²/|a|², compared with the squared
      // radius.
      if ((toTest.sqrMagnitude - dot * dot / axisSquareLength) > radius * radius)
        return false;

      debugShowWasInside = true;
      return true;
    }

    /// <summary>
    /// Get the world space position of the nearest point on the surface of the cylinder using the shortest distance.
    /// If a cylinder has scale of [50, 20, 50] then we assume its up axis is the height (1 might mean 50m)
    /// and that its 0, 2 axes have the radius extents
    /// </summary>
    /// <param name="position">The world space position from which the nearest point will be calculated.</param>
    /// <returns>Returns a position in world space.</returns>
    public override Vector3 GetClosestPoint(Vector3 position)
    {
      return MathUtils.GetClosestPointOnSurfaceCylinder(position, transform.position, transform.up, height, radius);
    }

    /// <summary>
    /// Get the surface normal of the cylinder at a given position. This test is relative to the position of the cylinder in world space rather
    /// than the actual position provided.
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public override Vector3 GetNormal(Vector3 position)
    {
      // The normal is always radial; the caps are never returned, and a point on the axis gives
      // the zero vector.
      return Vector3.ProjectOnPlane(position - transform.position, transform.up).normalized;
    }


    #endregion
  }
}
