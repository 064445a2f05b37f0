// Editor authoring tools and inspector attributes - what runs in a player: the surface baker, the grass
// placer's painted instances, and the fields the conditional-hide attributes name.
using System;
using System.Collections.Generic;
using System.Reflection;
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time. These share the booted game's singletons
    /// and the static input state.
    /// </summary>
    [Collection("Player loop")]
    public class EditorToolsTests
    {
        /// <summary>A flat square mesh of side 1 in the XZ plane, its two triangles facing up.</summary>
        static Mesh Square()
        {
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 0f, 1f), new Vector3(1f, 0f, 1f) };
            // The order 0,2,1 and 2,3,1 winds clockwise seen from +Y, and Unity takes clockwise as
            // the front face.
            mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            return mesh;
        }

        [Fact]
        public void TickingRebuildBakesTheCollidersSurfaceForTheClosestPointSearch()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject floor = new GameObject("Floor");
                floor.transform.position = new Vector3(10f, 0f, 0f);
                floor.transform.localScale = new Vector3(4f, 1f, 4f);
                floor.AddComponent<MeshFilter>().sharedMesh = Square();
                Collider floorCollider = floor.AddComponent<BoxCollider>();

                SurfaceBakerVolume volume = new GameObject("Volume").AddComponent<SurfaceBakerVolume>();
                volume.colliders = new List<Collider> { floorCollider };
                GameObject bakerObject = new GameObject("SurfaceBaker");
                // The object stays inactive until every field is set, so Awake and OnEnable run
                // with the volume list and step already in place.
                bakerObject.SetActive(false);
                SurfaceBaker baker = bakerObject.AddComponent<SurfaceBaker>();
                baker.sweepingStep = 0.25f;
                baker.volumes = new List<SurfaceBakerVolume> { volume };
                baker.TestMeHere = new GameObject("Probe").transform;
                // Scaled by 4 at x 10, the floor spans x 10..14 and z 0..4. The probe is 3 above
                // its centre (12, 0, 2), so the nearest point is straight below and distanceSq is
                // 3² = 9.
                baker.TestMeHere.position = new Vector3(12f, 3f, 2f);
                bakerObject.SetActive(true);

                baker.rebuild = true;
                game.Frames(1);

                // The baker clears the flag after the bake, so one frame is enough.
                Assert.False(baker.rebuild);
                float distanceSq;
                int closest = volume.FindClosestSurface_SLOW(baker.TestMeHere.position, out distanceSq);
                Assert.NotEqual(-1, closest);
                Vector3 surface;
                volume.GetPositionData(closest, out surface);
                Assert.Equal(0f, surface.y, 4);
                // The baked point may be off the exact spot below the probe by up to one
                // sweepingStep.
                Assert.True(new Vector2(surface.x - 12f, surface.z - 2f).magnitude <= baker.sweepingStep);
                Assert.Equal(9f, distanceSq, 0);
            }
        }

        [Fact]
        public void PaintedGrassIsInsetAlongItsNormalAndFollowsThePlacer()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = new GameObject("Grass");
                go.SetActive(false);
                GrassPlacer placer = go.AddComponent<GrassPlacer>();
                placer.instanceMesh = Square();
                // The cast picks the Shader constructor. A bare null would be ambiguous among
                // Material's constructors.
                placer.instanceMaterial = new Material((Shader)null);
                placer.insetAmount = 0.1f;
                go.SetActive(true);
                game.Frames(1);

                int index = placer.AddPosition(new Vector3(1f, 2f, 3f), Vector3.up * 5f, Vector3.up, 1.5f, Vector2.zero);
                // y is 2 minus insetAmount 0.1 along the up normal, and w carries the scale 1.5.
                AssertNear(new Vector4(1f, 1.9f, 3f, 1.5f), placer.spawnPositions[index]);

                go.transform.position = new Vector3(10f, 0f, 0f);
                game.Frames(1);
                // spawnPositions follow the placer's transform, so moving it 10 in x moves the
                // instance from 1 to 11.
                AssertNear(new Vector4(11f, 1.9f, 3f, 1.5f), placer.spawnPositions[index]);

                // Removing an index past the end leaves the list as it was.
                placer.RemovePosition(index + 1);
                Assert.Single(placer.spawnPositions);
                placer.RemovePosition(index);
                Assert.Empty(placer.localSpawnPositions);
            }
        }

        static void AssertNear(Vector4 expected, Vector4 actual)
        {
            // The comparison uses distance, so float error such as in 2 - 0.1 still passes.
            Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
        }

        /// <summary>The inspector hides a field by reading the field its attribute names on the same object (a C#
        /// property when the attribute says NonDataProperty); the drawer also takes the word "arrayLength" for the
        /// length of the array the field belongs with.</summary>
        [Fact]
        public void EveryConditionalHideNamesAFieldOfItsClass()
        {
            List<string> missing = new List<string>();
            foreach (Type type in typeof(AppManager).Assembly.GetTypes())
            {
                // DeclaredOnly checks each field once, on its declaring type, and not again on
                // every subclass.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    foreach ((string source, bool isProperty) in SourceFields(field))
                    {
                        // "arrayLength" is no member. The drawer reads it as the array length.
                        if (source != "arrayLength" && FindMember(type, source, isProperty) == null)
                        {
                            missing.Add(type.Name + "." + field.Name + " -> " + source);
                        }
                    }
                }
            }

            // Every bad name is gathered first, so one run lists them all.
            Assert.True(missing.Count == 0, string.Join("\n", missing));
        }

        static IEnumerable<(string, bool)> SourceFields(FieldInfo field)
        {
            foreach (ConditionalHideAttribute hide in field.GetCustomAttributes<ConditionalHideAttribute>())
            {
                yield return (hide.ConditionalSourceField, hide.NonDataProperty);
            }
            foreach (ConditionalEnumHideAttribute hide in field.GetCustomAttributes<ConditionalEnumHideAttribute>())
            {
                // Enum hides always name a field, never a property.
                yield return (hide.ConditionalSourceField, false);
            }
        }

        static MemberInfo FindMember(Type type, string name, bool isProperty)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // GetField on a subclass does not return a private field of its base class, so each
            // type up the chain is searched in turn.
            for (Type t = type; t != null; t = t.BaseType)
            {
                MemberInfo member = isProperty ? (MemberInfo)t.GetProperty(name, flags) : t.GetField(name, flags);
                if (member != null)
                {
                    return member;
                }
            }
            return null;
        }
    }
}
