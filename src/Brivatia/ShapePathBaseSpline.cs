using UnityEngine;

namespace brivatia
{
  [AddComponentMenu("brivatia/Shapes/ShapePathBaseSpline")]
  /// <summary>
  /// Class which is a ShapePrimitive
  /// It uses a PathBaseClass to define on which we test insidedness
  /// </summary>
  public class ShapePathBaseSpline : ShapePrimitive
  {
    public PathBase path;

    #region Base class overrides

    public override bool IsInside(Vector3 position, bool isDebug = false)
    {
      return path.IsWithinBounds(position);
    }


    public override Vector3 GetClosestPoint(Vector3 position)
    {
      // The extra numeric arguments are passed as fixed values.
      return path.FindClosestPosition(position, 1f, 0, 0);
    }

    
    public float GetHeight()
    {
      return path.extraBoundsY;
    }

    #endregion
  }
}
