using UnityEngine;

namespace brivatia
{
  [AddComponentMenu("brivatia/Shapes/ShapeLineSpline")]
  /// <summary>
  /// Specialized class which treats the points of a LineRenderer as a tube, whose radius follows the line's width curve
  /// plus an additional radius.
  /// </summary>
  public class ShapeLineSpline : ShapePrimitive
  {
    [SerializeField]
    LineRenderer line;
    [SerializeField]
    float additionalRadius;

    #region Base class overrides

    /// <summary>
    /// A point counts as inside only when a segment's clamped closest point equals it exactly. With
    /// fewer than two points there are no segments and the result is false.
    /// </summary>
    public override bool IsInside(Vector3 position, bool isDebug = false)
    {
      int segments = line.positionCount;
      if (!this.line.useWorldSpace)
        position = line.transform.InverseTransformPoint(position);

      for (int i = 1; i < segments; i++)
      {
        // The width curve is sampled at each point's share of the line, e.g. with 5 points the
        // second segment uses 0.25 and 0.5.
        float startRadius = line.widthCurve.Evaluate((i - 1) / (float)(segments - 1));
        float endRadius = line.widthCurve.Evaluate((i) / (float)(segments - 1));

        if (GetClosestPoint_SubSpline(position, line.GetPosition(i - 1), line.GetPosition(i), startRadius, endRadius) == position)
          return true;
      }
      return false;
    }

    public override Vector3 GetClosestPoint(Vector3 position)
    {
      int segments = line.positionCount;

      float maxDist = float.PositiveInfinity;
      Vector3 ret = new Vector3();

      if (!this.line.useWorldSpace)
        position = line.transform.InverseTransformPoint(position);

      for (int i = 1; i < segments; i++)
      {
        float startRadius = line.widthCurve.Evaluate((i - 1) / (float)(segments - 1));
        float endRadius = line.widthCurve.Evaluate((i) / (float)(segments - 1));

        Vector3 closestPoint = GetClosestPoint_SubSpline(position, line.GetPosition(i - 1), line.GetPosition(i), startRadius, endRadius);

        // Inside any segment returns the query position straight away, converted back to world
        // space when the line is not in world space.
        if (closestPoint == position)
          return this.line.useWorldSpace ? position : line.transform.TransformPoint(position);

        float dist = Vector3.SqrMagnitude(closestPoint - position);
        if (dist < maxDist)
        {
          maxDist = dist;
          ret = closestPoint;
        }
      }

      // Converts the result back to world space to match the input, which was taken into line
      // space above.
      if (!this.line.useWorldSpace)
        ret = line.transform.TransformPoint(ret);
      return ret;
    }

    Vector3 GetClosestPoint_SubSpline(Vector3 position, Vector3 p1, Vector3 p2, float startWidth, float endWidth)
    {
      Vector3 direction = p2 - p1;

      float xValue = Vector3.Dot(position - p1, direction);
      float squaredMag = direction.sqrMagnitude;
      float normalizedValue = xValue / squaredMag;

      Vector3 closestInLine = p1 + direction * normalizedValue;

      // Past either end the point and normalizedValue are clamped to that end, so the radius
      // there is the end's own width.
      if (xValue < 0)
      {
        closestInLine = p1;
        normalizedValue = 0;
      }
      if (xValue > squaredMag)
      {
        closestInLine = p2;
        normalizedValue = 1;
      }

      Vector3 dirToClosest = position - closestInLine;
      // Width is a diameter, so it is halved; the extra radius is added on top of the scaled
      // width.
      float radius = (startWidth * (1 - normalizedValue) + endWidth * normalizedValue) * line.widthMultiplier * 0.5f + additionalRadius;
      float sqrRadius = radius * radius;

      // Points within the radius are returned unchanged, which is what IsInside tests for
      // equality; points outside are pulled onto the tube surface.
      if (dirToClosest.sqrMagnitude > sqrRadius)
        dirToClosest = dirToClosest.normalized * radius;

      Vector3 outPos = closestInLine + dirToClosest;

      return outPos;
    }

    #endregion
  }
}
