// VFX, particles, shaders and surface effects: material properties, material swaps, emission and surface tags.
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Same collection, so these booted games never run alongside the other player loop tests.
    /// </summary>
    [Collection("Player loop")]
    public class SurfaceEffectsTests
    {
        static Material NewMaterial(string name)
        {
            Material material = new Material(Shader.Find("HDRP/Lit"));
            material.name = name;
            return material;
        }

        static MeshRenderer NewRenderer(GameObject parent, string name, params Material[] materials)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.AddComponent<MeshFilter>();
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = materials;
            return renderer;
        }

        [Fact]
        public void MaterialPropertySetterGivesItsRenderersOneCopyCarryingTheValue()
        {
            using (BootedGame game = new BootedGame())
            {
                Material glass = NewMaterial("Glass");
                glass.SetFloat("_Frost", 0.1f);
                GameObject window = new GameObject("Window");
                // The window stays inactive until the setter has its renderers, material and
                // property name, so it starts with all of them.
                window.SetActive(false);
                MeshRenderer left = NewRenderer(window, "Left", glass);
                MeshRenderer right = NewRenderer(window, "Right", glass);
                MaterialPropertySetter setter = window.AddComponent<MaterialPropertySetter>();
                setter.meshRenderers = new[] { left, right };
                setter.originalMaterial = glass;
                setter.propertyName = "_Frost";
                window.SetActive(true);
                game.Frames(2);

                setter.value = 0.75f;
                game.Frames(2);

                // The renderers get a new material, and both share that same copy rather than one
                // copy each.
                Assert.NotSame(glass, left.sharedMaterial);
                Assert.Same(left.sharedMaterial, right.sharedMaterial);
                Assert.Equal(0.75f, left.sharedMaterial.GetFloat("_Frost"));
                // The original material keeps its own value of 0.1.
                Assert.Equal(0.1f, glass.GetFloat("_Frost"));
            }
        }

        /// <summary>A value of 0 reaches the copy too: the renderers do not keep the original material's value.</summary>
        [Fact]
        public void MaterialPropertySetterWritesAZeroValueToItsCopy()
        {
            using (BootedGame game = new BootedGame())
            {
                Material glass = NewMaterial("Glass");
                glass.SetFloat("_Frost", 0.1f);
                GameObject window = new GameObject("Window");
                window.SetActive(false);
                MeshRenderer pane = NewRenderer(window, "Pane", glass);
                MaterialPropertySetter setter = window.AddComponent<MaterialPropertySetter>();
                setter.meshRenderers = new[] { pane };
                setter.originalMaterial = glass;
                setter.propertyName = "_Frost";
                // The value is set before activation, so the setter's first write has to carry the
                // 0.
                setter.value = 0f;
                window.SetActive(true);
                game.Frames(2);

                Assert.Equal(0f, pane.sharedMaterial.GetFloat("_Frost"));
            }
        }

        [Theory]
        [InlineData(true, "Glow")]
        [InlineData(false, "Rock (Instance)")]
        public void RemapperSwapsMaterialsMatchedByNameAndRestoresThemWhenDisabled(bool removeInstanceFromNames, string expectedFirst)
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject statue = new GameObject("Statue");
                statue.SetActive(false);
                MeshRenderer renderer = NewRenderer(statue, "Mesh", NewMaterial("Rock"), NewMaterial("Moss"));
                MaterialRemap remap = statue.AddComponent<MaterialRemap>();
                // This is a separate Material object that only shares the name, so matching goes
                // by name and not by reference.
                remap.fromMaterials = new List<Material> { NewMaterial("Rock") };
                remap.toMaterials = new List<Material> { NewMaterial("Glow") };
                remap.removeInstanceFromMaterialNames = removeInstanceFromNames;
                MaterialRemapper remapper = statue.AddComponent<MaterialRemapper>();
                remapper.visualsParent = statue.transform;
                remapper.remapper = remap;
                statue.SetActive(true);

                remapper.wantedRemapped = true;
                game.Frames(2);
                Assert.Equal(expectedFirst, renderer.sharedMaterials[0].name);
                // Moss is not in the from-list and stays as it was.
                Assert.Equal("Moss (Instance)", renderer.sharedMaterials[1].name);

                // Disabling the remapper puts the first material back.
                remapper.enabled = false;
                game.Frames(1);
                Assert.Equal("Rock (Instance)", renderer.sharedMaterials[0].name);
            }
        }

        [Fact]
        public void ParticleEnablerSwitchesEmissionRateWithItsObject()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject smoke = new GameObject("Smoke");
                ParticleSystem particles = smoke.AddComponent<ParticleSystem>();
                GameObject vent = new GameObject("Vent");
                vent.SetActive(false);
                ParticleSystemEnabler enabler = vent.AddComponent<ParticleSystemEnabler>();
                enabler.particleSystem = particles;
                enabler.emissionRateActive = 40f;
                enabler.emissionRateDeactive = 2f;

                vent.SetActive(true);
                game.Frames(1);
                // The rate follows the enabler's object and not the particle system's own object,
                // which stays active throughout.
                Assert.Equal(40f, particles.emission.rateOverTime.constant);

                vent.SetActive(false);
                game.Frames(1);
                Assert.Equal(2f, particles.emission.rateOverTime.constant);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SurfaceMaterialAndMeshComeFromTheTagAboveTheColliderAndUntaggedHasNone(bool tagged)
        {
            using (BootedGame game = new BootedGame())
            {
                SurfaceMaterialAsset mud = ScriptableObject.CreateInstance<SurfaceMaterialAsset>();
                GameObject ground = new GameObject("Ground");
                ground.AddComponent<SurfaceMaterialTag>().surfaceMaterialAsset = mud;
                GameObject visual = new GameObject("Visual");
                visual.transform.SetParent(ground.transform, false);
                // The mesh sits on a sibling of the collider under the tagged object, so the
                // lookup goes up to the tag rather than searching the collider's own object.
                MeshFilter groundMesh = visual.AddComponent<MeshFilter>();
                GameObject pebble = new GameObject("Pebble");
                pebble.transform.SetParent(ground.transform, false);
                pebble.AddComponent<SphereCollider>();
                GameObject wall = new GameObject("Wall");
                wall.AddComponent<BoxCollider>();
                // Pebble is a child of the tagged ground. Wall has no tag above it, so both
                // lookups return false and leave their outputs null.
                Collider collider = tagged ? pebble.GetComponent<Collider>() : wall.GetComponent<Collider>();

                SurfaceMaterialAsset found;
                Assert.Equal(tagged, SurfaceMaterialManager.QuerySurfaceMaterial(collider, out found));
                Assert.Same(tagged ? mud : null, found);
                MeshFilter mesh = null;
                Assert.Equal(tagged, SurfaceMaterialManager.QueryVisualMesh(collider, ref mesh));
                Assert.Same(tagged ? groundMesh : null, mesh);
            }
        }
    }
}
