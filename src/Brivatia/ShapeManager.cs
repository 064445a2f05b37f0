using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivatia
{
  [AddComponentMenu("brivatia/Shapes/ShapeManager")]
  /// <summary>
  /// This static singleton keeps track of all the shapes which are in use and tracks the shape tags,
  /// providing the user with a mechansism to ascertain whether an arbitrary location lies within a collection
  /// of tagged shapes at any given moment.
  /// </summary>
  public class ShapeManager : RegisteredObjectManagerSingleton<ShapePrimitive>
  {
    /// <summary> 
    /// A collection of shapes which are all tagged with the same string.
    /// </summary>
    [Serializable]
    public class TaggedShapedCollection
    {
      public string tag;
      public List<ShapePrimitive> shapes = new List<ShapePrimitive>();

      /// <summary> Returns a new TaggedShapedCollection with the given tag.</summary>
      public TaggedShapedCollection(string _tag)
      {
        tag = _tag;
      }
    }

    public static ShapeManager shapeManagerInstance;
    Dictionary<string, TaggedShapedCollection> taggedShapedCollectionDictionary = new Dictionary<string, TaggedShapedCollection>();

    #region Internal API

    public override void OnStart()
    {
      base.OnStart();
      // Set in OnStart, so the static tag queries return false until this runs.
      shapeManagerInstance = ShapeManager.instance as ShapeManager;
    }

    /// <summary> Find and return a TaggedShapedCollection mapped to a given tag string. </summary>
    public TaggedShapedCollection FindCollection(string tag)
    {
      // Returns null for an unknown tag instead of creating one, so lookups never add entries.
      if (taggedShapedCollectionDictionary.ContainsKey(tag))
        return taggedShapedCollectionDictionary[tag];

      return null;
    }

    /// <summary> Returns an existing TaggedShapedCollection for a given tag or creates and returns a new TaggedShapedCollection.</summary>
    TaggedShapedCollection FindOrCreateCollection(string tag)
    {
      TaggedShapedCollection ret = FindCollection(tag);
      if (ret != null)
        return ret;

      ret = new TaggedShapedCollection(tag);
      taggedShapedCollectionDictionary.Add(tag, ret);
      return ret;
    }

    /// <summary> Inspect all the attached tags on the given shape and for each tag then add the shape to taggedShapedCollectionDictionary. </summary>
    public override void OnAdd(ShapePrimitive item)
    {
      base.OnAdd(item);

      // A shape with the same tag listed twice is added to that collection twice.
      for (int i = 0; i < item.tags.Count; i++)
        FindOrCreateCollection(item.tags[i]).shapes.Add(item);
    }

    /// <summary> Inspect all the attached tags on the given shape and for each tag then remove the shape from taggedShapedCollectionDictionary. </summary>
    public override void OnRemove(ShapePrimitive item)
    {
      base.OnRemove(item);

      for (int i = 0; i < item.tags.Count; i++)
        FindCollection(item.tags[i]).shapes.Remove(item);
    }

    #endregion

    #region Static API

    /// <summary>
    /// Test whether a position is inside or on the surface of a shape bearing the given zero or more tag. This test will ignore any surface normals
    /// on the attached surfaces and acts soley as a position and size test. This is best suited for setting limits in where a character may reside,
    /// and for 2.5D gameplay where we cant the concept of going above or below a surface.
    /// </summary>
    /// <param name="tag">Zone body shape tags to test.</param>
    /// <param name="position">World space position.</param>
    public static bool IsInsideIgnoreY(string tag, Vector3 position, out ShapePrimitive shape)
    {
      if (shapeManagerInstance)
      {
        TaggedShapedCollection collection = shapeManagerInstance.FindCollection(tag);
        if (collection != null)
        {
          // Shapes are tested in registration order and the first hit wins; an unknown tag gives
          // false.
          for (int i = 0; i < collection.shapes.Count; i++)
          {
            ShapePrimitive sp = collection.shapes[i];
            if (sp.IsInsideIgnoreY(position))
            {
              shape = sp;
              return true;
            }
          }
        }
      }

      shape = null;
      return false;
    }


    /// <summary>
    /// Test whether a position is inside or on the surface of a shape bearing the given zero or more tag. This test will ignore any surface normals
    /// on the attached surfaces and acts soley as a position and size test. This is best suited for setting limits in where a character may reside,
    /// and for 2.5D gameplay where we cant the concept of going above or below a surface.
    /// </summary>
    /// <param name="tag">Zone body shape tags to test.</param>
    /// <param name="position">World space position.</param>
    public static bool IsInside(string tag, Vector3 position, out ShapePrimitive shape)
    {
      if (shapeManagerInstance)
      {
        TaggedShapedCollection collection = shapeManagerInstance.FindCollection(tag);
        if (collection != null)
        {
          for (int i = 0; i < collection.shapes.Count; i++)
          {
            ShapePrimitive sp = collection.shapes[i];
            if (sp.IsInside(position))
            {
              shape = sp;
              return true;
            }
          }
        }
      }

      shape = null;
      return false;
    }

    /// <summary>
    /// Test whether a position is inside or on the surface of a shape bearing the given zero or more tag. This test will ignore any surface normals
    /// on the attached surfaces and acts soley as a position and size test. This is best suited for setting limits in where a character may reside,
    /// and for 2.5D gameplay where we cant the concept of going above or below a surface.
    /// </summary>
    /// <param name="tag">Zone body shape tags to test.</param>
    /// <param name="position">World space position.</param>
    public static bool IsInside(string tag, Vector3 position)
    {
      ShapePrimitive shape;
      return IsInside(tag, position, out shape);
    }

    /// <summary>
    /// Test whether a shape intersects with any other active shapes. This returns a list of all active shapes which overlap with the supplied shape.
    /// Note that this test isn't particularly intelligent and is only considering shape spatial conflict whilst ignoring the surface normals on each shape.
    /// </summary>
    /// <param name="shape">Shape to test.</param>
    /// <param name="overlappingShapes">List of out shapes which overlap with the supplied shape.</param>
    public static bool Overlaps(ShapePrimitive shape, out List<ShapePrimitive> overlappingShapes)
    {
      overlappingShapes = new List<ShapePrimitive>();
      if (ShapeManager.instance)
      {
        var activeShapes = ShapeManager.instance.ActiveItems;
        foreach (var s in activeShapes)
        {
          if (s == shape) // If the shapes are the same just skip
            continue;

          // Each active shape is compared once against the given one, skipping itself; the
          // Contains check makes the cost grow with the square of the hit count.
          if (s.Overlaps(shape) && !overlappingShapes.Contains(s))
            overlappingShapes.Add(s);
        }
      }

      if (overlappingShapes.Count > 0)
        return true;

      return false;
    }

    /// <summary>
    /// Test whether any shapes of the given zone intersect with any other active shapes. 
    /// This returns a list of all active shapes which overlap with the supplied shape.
    /// Note that this test isn't particularly intelligent and is only considering shape spatial conflict whilst ignoring the surface normals on each shape.
    /// </summary>
    /// <param name="zone">Zone to test.</param>
    /// <param name="overlappingShapes">List of out shapes which overlap with the supplied shape.</param>
    public static bool Overlaps(ZoneBase zone, out List<ShapePrimitive> overlappingShapes)
    {
      overlappingShapes = new List<ShapePrimitive>();
      var zoneShapes = zone.GetShapes();

      foreach (var s in zoneShapes)
      {
        List<ShapePrimitive> shapes = new List<ShapePrimitive>();
        ShapeManager.Overlaps(s, out shapes);

        // Each overlapping shape is added once, and the zone's own shapes are not reported.
        foreach (var o in shapes)
          if (!zoneShapes.Contains(o) && !overlappingShapes.Contains(o))
            overlappingShapes.Add(o);
      }

      if (overlappingShapes.Count > 0)
        return true;

      return false;
    }

    #endregion
  }
}
