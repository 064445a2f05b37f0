using System;
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using brivatia;
using Brivatia;
using Unity.Mathematics;


namespace brivatia
{
  [AddComponentMenu("brivatia/Shapes/ShapeCuboid")]
  /// <summary>
  /// A general purpose and high performance class which describes a cuboid in terms of its position, rotation and size.
  /// </summary>
  public class ShapeCuboid : ShapePrimitive
  {
    /// <summary>
    /// Flags values are powers of two so sides can be combined, e.g. RIGHT | LOWER = 10, as
    /// LineIntersectsBorder expects.
    /// </summary>
    [Flags]
    public enum CUBOID_BOUNDRY
    {
      UPPER = 1,
      RIGHT = 2,
      LEFT = 4,
      LOWER = 8,
    }

    /// <summary>
    /// Set this bool to have this shape drawn as filled shape in debug mode.
    /// </summary>
    public bool drawFilledShapes = false;
    public bool hideDebugShape = false;
    float4x4 cachedWorldTransform;
    float4x4 cachedInvWorldTransform;

    #region Base class overrides

    public override void OnAwake()
    {
      base.OnAwake();
      // The job matrices are captured once here, so moving, rotating or scaling the cuboid
      // afterwards is not seen by FillOutSpatialTestJob.
      cachedWorldTransform = transform.localToWorldMatrix;
      cachedInvWorldTransform = transform.worldToLocalMatrix;
    }

    public override void DoDebugDrawShape(Color colour)
    {
      if (hideDebugShape) { return; }
      base.DoDebugDrawShape(colour);

      // The filled view is used whenever it is asked for on this shape or when wireframe mode is
      // globally off, and the wireframe path below is then skipped.
      if (drawFilledShapes || !HelperEditorSettings.DebugShowShapesAsWireframe)
      {
        DrawAsFilledShape();
        return;
      }

      float lineCircleRadius = 1f;
      Vector3 lineCircleSize = transform.localScale * lineCircleRadius;
      Color lineCircleColour = MakeDebugColor(colour);

      // The wire cube is sized from localScale, so it matches the volume only when the parent has
      // no scale.
      DebugManager.DrawWireFrameCubeboid(transform.position, transform.rotation, lineCircleSize, lineCircleColour, debugDotWireframeLines);

      // circlePos is the centre of the back face (local -z), circlePos2 the centre of the front
      // face; the arrow from back to centre shows the facing direction.
      Vector3 circlePos = -transform.forward * (transform.localScale.z * 0.5f) + transform.position;
      float circleRadius = Mathf.Min(transform.localScale.x, transform.localScale.y) * 0.5f;
      DebugManager.DrawCircle(transform.forward, circlePos, circleRadius * 0.9f, 12, lineCircleColour, 0f, false, debugDotWireframeLines);
      DebugManager.DrawCircle(transform.forward, circlePos, circleRadius * 0.8f, 12, lineCircleColour, 0f, false, debugDotWireframeLines);

      Vector3 circlePos2 = transform.forward * (transform.localScale.z * 0.5f) + transform.position;
      DebugManager.DrawCircle(-transform.forward, circlePos2, circleRadius * 0.5f, 12, lineCircleColour, 0f, false, debugDotWireframeLines);

      DebugManager.DrawArrow(circlePos, transform.position, Color.red, 0f, false, debugDotWireframeLines);

      // Four rungs per unit of depth, e.g. a depth of 2.6 gives 10 rungs; fewer than two are
      // skipped, which also keeps the divisor ladderCount - 1 above zero.
      int ladderCount = (int)(transform.localScale.z * 4);

      if(ladderCount > 1)
      {
        Vector3 dir = transform.rotation * new Vector3(0, transform.localScale.y, 0);

        for (int i = 0; i < ladderCount; i++)
        {
          float pos = (float)i / (ladderCount - 1);
          // Each rung runs from half the height below the back-to-front line up to that line,
          // spaced evenly from back face to front face.
          Vector3 a = ((circlePos2 - circlePos) * pos + circlePos) + -(dir * 0.5f);
          Vector3 b = a + (dir * 0.5f);

          DebugManager.DrawLine(a, b, lineCircleColour, debugDotWireframeLines);
        }
      }
    }

    void DrawAsFilledShape()
    {
      if (ownedByZone)
      {
        // Drawing a unit cube under this matrix gives the cuboid at its lossy (world) scale.
        Gizmos.matrix = Matrix4x4.TRS(transform.TransformPoint(Vector3.zero), transform.rotation, transform.lossyScale);
        // Zone-owned shapes take the camera zone's blend colour; any other owner draws white.
        Color colour = ownedByZone is CameraZoneBase ? ((CameraZoneBase)ownedByZone).BlendCameraVolumesColour : Color.white;

        // Filled cuboid, back face culled
        colour.a = 0.6f;
        Gizmos.color = colour;
        if (!HelperEditorSettings.DebugShowShapesAsWireframe)
        {
          Gizmos.DrawCube(Vector3.zero, Vector3.one);
          // The second cube with negated size turns the faces inside out, so the inner sides are
          // drawn too despite back face culling.
          Gizmos.DrawCube(Vector3.zero, -Vector3.one);
        }

        // Wirtframe cuboid
        colour.a = 1;
        Gizmos.color = colour;
        if (!HelperEditorSettings.DebugShowShapesAsFillOnly)
          Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
      }
      else
      {
        Gizmos.matrix = Matrix4x4.TRS(transform.TransformPoint(Vector3.zero), transform.rotation, transform.lossyScale);

        // Filled cuboid, back face culled
        debugNotInsideColour.a = 0.2f;
        Gizmos.color = debugNotInsideColour;
        if (!HelperEditorSettings.DebugShowShapesAsWireframe)
        {
          Gizmos.DrawCube(Vector3.zero, Vector3.one);
          Gizmos.DrawCube(Vector3.zero, -Vector3.one);
        }

        // Wirtframe cuboid
        debugNotInsideColour.a = 1;
        Gizmos.color = debugNotInsideColour;
        if (!HelperEditorSettings.DebugShowShapesAsFillOnly)
          Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
      }
    }

    /// <summary>
    /// Copies the matrices cached in OnAwake rather than reading the transform, so the job needs no
    /// transform access.
    /// </summary>
    public void FillOutSpatialTestJob(ref CuboidSpatialTestPointsJob cuboidSpatialTestPointsJob)
    {
      cuboidSpatialTestPointsJob.cuboidTransform = cachedWorldTransform;
      cuboidSpatialTestPointsJob.invCuboidTransform = cachedInvWorldTransform;
    }

    /// <summary>
    /// Tests whether a position is inside the cuboid.
    /// </summary>
    /// <param name="position">World space position of location to test.</param>
    /// <returns>True if position is inside the cuboid, else false.</returns>
    public bool IsInside(Vector3 position, bool isDebug = false, bool allowFor2DP = false)
    {
      // Transform into local space
      position -= transform.position;
      // Only position and rotation are undone here; the half extents come from localScale, so a
      // scaled parent is not taken into account.
      Vector3 localPos = Quaternion.Inverse(transform.rotation) * position;
      Vector3 halfScale = transform.localScale * 0.5f;

      // Comparison checks in local space
      if (localPos.x < -halfScale.x || localPos.x > halfScale.x)
        if (!allowFor2DP || Mathf.Abs(localPos.x) - Mathf.Abs(halfScale.x) >= 0.01f) return false;
      if (localPos.y < -halfScale.y || localPos.y > halfScale.y)
        if (!allowFor2DP || Mathf.Abs(localPos.y) - Mathf.Abs(halfScale.y) >= 0.01f) return false;
      if (localPos.z < -halfScale.z || localPos.z > halfScale.z)
        if (!allowFor2DP || Mathf.Abs(localPos.z) - Mathf.Abs(halfScale.z) >= 0.01f) return false;

      // The debug flag is only ever set to true here; clearing it is left to the caller or the
      // base class.
      debugShowWasInside = true;
      return true;
    }

    public override bool IsInside(Vector3 position, bool isDebug = false)
    {
      // The base call runs first for its side effects; its result is ignored.
      base.IsInside(position, isDebug);
      return IsInside(position, isDebug, false);
    }

    public override bool IsInsideIgnoreY(Vector3 position, bool isDebug = false)
    {
      base.IsInsideIgnoreY(position, isDebug);
      return IsInsideIgnoreY(position, isDebug, false);
    }

    /// <summary>
    /// Tests whether a position is inside the cuboid.
    /// </summary>
    /// <param name="position">World space position of location to test.</param>
    /// <returns>True if position is inside the cuboid, else false.</returns>
    public bool IsInsideIgnoreY(Vector3 position, bool isDebug = false, bool allowFor2DP = false)
    {
      // This calls the base IsInside, not IsInsideIgnoreY, so the override above triggers both
      // base methods.
      base.IsInside(position, isDebug);
      // Transform into local space
      position -= transform.position;
      Vector3 localPos = Quaternion.Inverse(transform.rotation) * position;
      Vector3 halfScale = transform.localScale * 0.5f;

      // Comparison checks in local space
      if (localPos.x < -halfScale.x || localPos.x > halfScale.x)
        if (!allowFor2DP || Mathf.Abs(localPos.x) - Mathf.Abs(halfScale.x) >= 0.01f) return false;
      // The y test is left out, so any height counts as long as x and z fall within the footprint.
      if (localPos.z < -halfScale.z || localPos.z > halfScale.z)
        if (!allowFor2DP || Mathf.Abs(localPos.z) - Mathf.Abs(halfScale.z) >= 0.01f) return false;

      debugShowWasInside = true;
      return true;
    }

    /// <summary>
    /// Get the world space position of the nearest point on the surface of the cuboid using the shortest distance.
    /// </summary>
    /// <param name="position">The world space position from which the nearest point will be calculated.</param>
    /// <returns>Returns a position in world space.</returns>
    public override Vector3 GetClosestPoint(Vector3 position)
    {
      return MathUtils.GetClosestPointOnSurfaceCuboid(position, transform.position, transform.localScale, transform.rotation);
    }

    /// <summary>
    /// Get the world space position of the nearest point on the surface of the cuboid using the shortest distance and 
    /// constrain the resulting position to the bounds of the cuboid in local space. This can be used in cases where the 
    /// zone volume should act like a wall or soft boundry in 2.5D games.
    ///
    /// Note this involves projecting onto a plane, which then requires intersection checks for edges. Yes.
    /// </summary>
    /// <param name="position">The world space position from which the nearest point will be calculated.</param>
    /// <returns>Returns a position in world space.</returns>
    public override Vector3 GetClosestPointClampedToBoundary(Vector3 position)
    {
      return MathUtils.GetClosestPointClampedToSurfaceCuboid(position, transform.position, transform.localScale, transform.rotation);
    }

    /// <summary>
    /// Check whether a ray intersects with the surface of the cuboid and determine intersection distance.
    /// </summary>
    /// <param name="ray">World space ray.</param>
    /// <param name="distance">If a successfull intersection occurs, this will be set to the distance</param>
    /// <returns>Returns true on a successfull intersection test, else returns false.</returns>
    public override bool IntersectRay(Ray ray, out float distance)
    {
      return MathUtils.RayIntersectsCuboid(ray, transform.position, transform.localScale, transform.rotation, out distance);
    }

    /// <summary>
    /// Returns an AABB in world space which bounds the cuboid. This is slow and fairly pointless except
    /// for bake testing.
    /// </summary>
    /// <returns>AABB</returns>
    public override Bounds GetWorldSpaceBounds()
    {

      // Starting with a zero-size box at the centre and growing over all eight transformed corners
      // gives an axis-aligned box that holds the rotated cuboid.
      Bounds bounds = new Bounds(Center(), Vector3.zero);
      bounds.Encapsulate(transform.TransformPoint(new Vector3(-0.5f, 0.5f, -0.5f)));
      bounds.Encapsulate(transform.TransformPoint(new Vector3(0.5f, 0.5f, -0.5f)));
      bounds.Encapsulate(transform.TransformPoint(new Vector3(0.5f, 0.5f, 0.5f)));
      bounds.Encapsulate(transform.TransformPoint(new Vector3(-0.5f, 0.5f, 0.5f)));

      bounds.Encapsulate(transform.TransformPoint(new Vector3(-0.5f, -0.5f, -0.5f)));
      bounds.Encapsulate(transform.TransformPoint(new Vector3(0.5f, -0.5f, -0.5f)));
      bounds.Encapsulate(transform.TransformPoint(new Vector3(0.5f, -0.5f, 0.5f)));
      bounds.Encapsulate(transform.TransformPoint(new Vector3(-0.5f, -0.5f, 0.5f)));
      return bounds;
    }

    /// <summary>
    /// Finds which of the four footprint sides lies nearest on the XZ plane. Ties keep the earlier
    /// side in the order RIGHT, LOWER, LEFT, UPPER, and the ref outputs are only written for the
    /// winning side.
    /// </summary>
    public CUBOID_BOUNDRY GetClosestBoundry(Vector3 position, ref Vector3 closestPointOnBoundary, ref Vector3 boundaryDir, ref float closestBoundaryDist, bool clampToEdge = false)
    {
      Vector3 upperRight = Vector3.zero;
      Vector3 lowerRight = Vector3.zero;
      Vector3 lowerLeft = Vector3.zero;
      Vector3 upperLeft = Vector3.zero;

      GetBoundryWorldPositions(ref upperRight, ref lowerRight, ref lowerLeft, ref upperLeft);

      // Corners are flattened to y = 0 while position keeps its own height, so the distances
      // include the position's height.
      upperRight.y = 0;
      lowerRight.y = 0;
      lowerLeft.y = 0;
      upperLeft.y = 0;

      closestBoundaryDist = float.MaxValue;
      // Stays 0 (no flag) only if every distance is NaN or infinite; any finite distance beats
      // float.MaxValue.
      CUBOID_BOUNDRY ret = 0;

      if (closestBoundaryDist > Vector3.Distance(position, Utils.NearestPointOnLine(lowerRight, upperRight, position, clampToEdge)))
      {
        boundaryDir = Vector3.Normalize(lowerRight - upperRight);
        closestPointOnBoundary = Utils.NearestPointOnLine(lowerRight, upperRight, position, clampToEdge);
        closestBoundaryDist = Vector3.Distance(position, closestPointOnBoundary);
        ret = CUBOID_BOUNDRY.RIGHT;
      }
      if (closestBoundaryDist > Vector3.Distance(position, Utils.NearestPointOnLine(lowerLeft, lowerRight, position, clampToEdge)))
      {
        boundaryDir = Vector3.Normalize(lowerLeft - lowerRight);
        closestPointOnBoundary = Utils.NearestPointOnLine(lowerLeft, lowerRight, position, clampToEdge);
        closestBoundaryDist = Vector3.Distance(position, closestPointOnBoundary);
        ret = CUBOID_BOUNDRY.LOWER;
      }
      if (closestBoundaryDist > Vector3.Distance(position, Utils.NearestPointOnLine(upperLeft, lowerLeft, position, clampToEdge)))
      {
        boundaryDir = Vector3.Normalize(upperLeft - lowerLeft);
        closestPointOnBoundary = Utils.NearestPointOnLine(upperLeft, lowerLeft, position, clampToEdge);
        closestBoundaryDist = Vector3.Distance(position, closestPointOnBoundary);
        ret = CUBOID_BOUNDRY.LEFT;
      }
      if (closestBoundaryDist > Vector3.Distance(position, Utils.NearestPointOnLine(upperRight, upperLeft, position, clampToEdge)))
      {
        boundaryDir = Vector3.Normalize(upperRight - upperLeft);
        closestPointOnBoundary = Utils.NearestPointOnLine(upperRight, upperLeft, position, clampToEdge);
        closestBoundaryDist = Vector3.Distance(position, closestPointOnBoundary);
        ret = CUBOID_BOUNDRY.UPPER;
      }

      return ret;
    }

    /// <summary>
    /// Checks only the sides whose flags are set, in the order RIGHT, LOWER, LEFT, UPPER, and
    /// returns at the first hit; boundaryLineDir is left as is when nothing is hit.
    /// </summary>
    public bool LineIntersectsBorder(Vector3 p1, Vector3 p2, CUBOID_BOUNDRY boundaries, ref Vector3 boundaryLineDir)
    {
      Vector3 upperRight = Vector3.zero;
      Vector3 lowerRight = Vector3.zero;
      Vector3 lowerLeft = Vector3.zero;
      Vector3 upperLeft = Vector3.zero;

      GetBoundryWorldPositions(ref upperRight, ref lowerRight, ref lowerLeft, ref upperLeft);

      upperRight.y = 0;
      lowerRight.y = 0;
      lowerLeft.y = 0;
      upperLeft.y = 0;

      Vector3 intersection = Vector3.zero;

      if (((int)boundaries & (int)CUBOID_BOUNDRY.RIGHT) > 0)
      {
        if (Utils.FixedSizeLineIntersection(p1, p2, lowerRight, upperRight, ref intersection, true, true))
        {
          boundaryLineDir = Vector3.Normalize(lowerRight - upperRight);
          return true;
        }
      }

      if (((int)boundaries & (int)CUBOID_BOUNDRY.LOWER) > 0)
      {
        if (Utils.FixedSizeLineIntersection(p1, p2, lowerLeft, lowerRight, ref intersection, true, true))
        {
          boundaryLineDir = Vector3.Normalize(lowerLeft - lowerRight);
          return true;
        }
      }

      if (((int)boundaries & (int)CUBOID_BOUNDRY.LEFT) > 0)
      {
        if (Utils.FixedSizeLineIntersection(p1, p2, upperLeft, lowerLeft, ref intersection, true, true))
        {
          boundaryLineDir = Vector3.Normalize(upperLeft - lowerLeft);
          return true;
        }
      }

      if (((int)boundaries & (int)CUBOID_BOUNDRY.UPPER) > 0)
      {
        if (Utils.FixedSizeLineIntersection(p1, p2, upperRight, upperLeft, ref intersection, true, true))
        {
          boundaryLineDir = Vector3.Normalize(upperRight - upperLeft);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Get the surface normal of the widest point on the cuboid. This test is relative to the position of the cuboid in world space rather
    /// than the actual position provided.
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public override Vector3 GetNormal(Vector3 position)
    {
      // Transform into local space
      position -= transform.position;
      Vector3 localPos = Quaternion.Inverse(transform.rotation) * position;
      Vector3 halfScale = transform.localScale * 0.5f;

      Vector3 ret = localPos;
      // Dividing by the half extents makes faces sit at ±1, so the face is picked by relative
      // rather than absolute distance, e.g. (3, 1, 0) in a 10×2×2 box gives (0.6, 1, 0) and picks
      // the top face.
      ret.x /= halfScale.x;
      ret.y /= halfScale.y;
      ret.z /= halfScale.z;

      float largest = Mathf.Max(Mathf.Abs(ret.x), Mathf.Abs(ret.y), Mathf.Abs(ret.z));

      // A position on an edge or corner matches more than one axis, and normalizing gives the
      // diagonal between those faces. At the exact centre every axis gives 0 and the result is the
      // zero vector.
      ret.x = (largest == Mathf.Abs(ret.x) ? Mathf.Sign(ret.x) : 0);
      ret.y = (largest == Mathf.Abs(ret.y) ? Mathf.Sign(ret.y) : 0);
      ret.z = (largest == Mathf.Abs(ret.z) ? Mathf.Sign(ret.z) : 0);

      return transform.rotation * ret.normalized;
    }

    public override void GetBoundryWorldPositions(ref Vector3 upperRight, ref Vector3 lowerRight, ref Vector3 lowerLeft, ref Vector3 upperLeft, bool XZ = true)
    {
      if (XZ)
      {
        upperRight = transform.TransformPoint((Vector3.forward + Vector3.right) * 0.5f);
        upperLeft = transform.TransformPoint((Vector3.forward - Vector3.right) * 0.5f);
        lowerRight = transform.TransformPoint((-Vector3.forward + Vector3.right) * 0.5f);
        lowerLeft = transform.TransformPoint((-Vector3.forward + -Vector3.right) * 0.5f);
      }
      else
      {
        upperRight = transform.TransformPoint((-Vector3.up + Vector3.right) * 0.5f);
        upperLeft = transform.TransformPoint((-Vector3.up - Vector3.right) * 0.5f);
        lowerRight = transform.TransformPoint((Vector3.up + Vector3.right) * 0.5f);
        lowerLeft = transform.TransformPoint((Vector3.up - Vector3.right) * 0.5f);
      }
    }

    #endregion
  }
}
