using UnityEngine;

#pragma warning disable 0649

namespace brivatia
{
  [AddComponentMenu("brivatia/Shapes/ShapeMetaballs")]
  /// <summary>
  /// A shape whose volume is described by the metaballs of a MetaballRenderer.
  /// </summary>
  public class ShapeMetaballs : ShapePrimitive
  {
    [SerializeField]
    MetaballRenderer metaballs;

    // state has flags
    //// 1: 0 for sphere, 1 for box
    //// 2: 0 for join, 1 for cut

    float sdBox(Vector3 p, Vector3 b)
    {
      // Standard signed distance to a box with half extents b: negative inside, zero on the
      // surface.
      Vector3 d = new Vector3(Mathf.Abs(p.x), Mathf.Abs(p.y), Mathf.Abs(p.z)) - b;
      return Mathf.Min(Mathf.Max(d.x, Mathf.Max(d.y, d.z)), 0.0f) + new Vector3(Mathf.Max(d.x, 0.0f), Mathf.Max(d.y, 0.0f), Mathf.Max(d.z, 0.0f)).magnitude;
    }

    float sdSphere(Vector3 p, float radius)
    {
      return p.magnitude - radius;
    }

    /// <summary>
    /// A smooth minimum blending the two values within a range of r, e.g. a = b gives min − r/4. A
    /// zero softness gives the plain minimum.
    /// </summary>
    float softMin(float a, float b, float r)
    {
      if (r == 0)
        return Mathf.Min(a, b);
      float e = Mathf.Max(r - Mathf.Abs(a - b), 0);
      return Mathf.Min(a, b) - (e*e*0.25f) / r;
    }

    float softMax(float a, float b, float r)
    {
      if (r == 0)
        return Mathf.Max(a, b);
      float e = Mathf.Max(r - Mathf.Abs(a - b), 0);
      // Unlike the usual smooth maximum, this subtracts the blend term as well, so cut edges are
      // pulled outward rather than rounded in.
      return Mathf.Max(a, b) - (e*e*0.25f) / r;
    }

    public override bool IsInside(Vector3 position, bool isDebug = false)
    {
      base.IsInside(position, isDebug);

      // Starting at 1 acts as empty space one unit outside the surface, so the first join blends
      // against it.
      float d = 1;
      int dataCount = 0;
      MetaballRenderer.MetaballData[] dataSrc = metaballs.GetData(out dataCount);
      for (int i = 0; i < dataCount; i++)
      {
        var data = dataSrc[i];
        // Bit 2 set means cut, bit 1 set means box; otherwise join and sphere. A sphere's radius
        // is taken from halfScale.x.
        if ((data.state & 2) != 0) // cut
        {
          if ((data.state & 1) != 0) // box
            d = softMax(d, -sdBox(position - data.position, data.halfScale), data.softness);
          else // sphere
            d = softMax(d, -sdSphere(position - data.position, data.halfScale.x), data.softness);
        }
        else // join
        {
          if ((data.state & 1) != 0) // box
            d = softMin(d, sdBox(position - data.position, data.halfScale), data.softness);
          else // sphere
            d = softMin(d, sdSphere(position - data.position, data.halfScale.x), data.softness);
        }
      }
      // The point is inside when the distance after all joins and cuts is not positive.
      return d <= 0;
    }

    public override Vector3 GetClosestPoint(Vector3 position)
    {
      return base.GetClosestPoint(position);
    }
  }
}
