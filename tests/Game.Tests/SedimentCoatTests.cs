// The sediment coat a character picks up wading through puddles, shows on its body and drips away.
using Brivatia;
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class SedimentCoatTests
    {
        [Fact]
        public void WadingThroughAPuddleCoatsTheVillagerWhoDripsItBackAtItsEdge()
        {
            using (var game = new BootedGame())
            {
                SedimentPuddle puddle = SedimentTests.Puddle(new Vector3(6f, 0f, -6f), 0.5f);
                Villager villager = Villager.Place(new Vector3(6f, 0f, -6f));
                game.Frames(10);

                Assert.True(villager.coat.IsInSediment);
                Assert.True(villager.coat.SedimentAmount > 0.2f);
                SkinnedMeshRenderer skin = villager.entity.SpawnedAnimatorInstance.GetComponentInChildren<SkinnedMeshRenderer>();
                Assert.Equal(villager.coat.SedimentAmount, skin.material.GetFloat("_SedimentTransitionBottomUp"), 3);

                float coated = villager.coat.SedimentAmount;
                float puddleFill = puddle.totalFill;
                villager.entity.transform.position = new Vector3(6f, 0f, -4.4f);
                game.Frames(30);
                Assert.False(villager.coat.IsInSediment);
                Assert.InRange(villager.coat.SedimentAmount, 0.01f, coated - 0.01f);
                Assert.True(puddle.totalFill > puddleFill);
            }
        }

        /// <summary>A nearly empty puddle (fill 0.1 or less) never coats anyone: here the player standing in it.</summary>
        [Theory]
        [InlineData(0.08f, false)]
        [InlineData(0.3f, true)]
        public void OnlyAPuddleWithEnoughSedimentCoats(float fill, bool coats)
        {
            using (var game = new BootedGame())
            {
                SedimentTests.Puddle(game.Player.transform.position, fill);
                game.Frames(10);

                Assert.Equal(coats, game.Player.GetEntityComponent<EntityComponentSedimentCoat>().SedimentAmount > 0f);
            }
        }

        /// <summary>A puddle freezing around the villager's legs holds its movement, unless the puddle is not one that
        /// holds, or the freeze is elsewhere in the puddle.</summary>
        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, false)]
        [InlineData(true, true, false)]
        public void APuddleFreezingAroundTheLegsHoldsTheVillager(bool puddleHolds, bool freezeElsewhere, bool held)
        {
            using (var game = new BootedGame())
            {
                SedimentPuddle puddle = SedimentTests.Puddle(new Vector3(6f, 0.1f, -6f), 0.5f);
                puddle.inhibitsMovementWhenFrozen = puddleHolds;
                Villager villager = Villager.Place(new Vector3(6f, 0f, -6f));
                game.Frames(3);
                Assert.False(villager.inhibitor.shouldMovementBeInhibited);

                SedimentLightCaster lamp = SedimentTests.Lamp(freezeElsewhere ? new Vector3(7f, 0.6f, -5f) : new Vector3(6f, 1f, -6f), EnvironmentalSedimentSystem.Action.Freeze, false);
                lamp.radius = freezeElsewhere ? 0.6f : 3f;
                lamp.gameObject.SetActive(true);
                game.Frames(3);

                Assert.Equal(held, villager.inhibitor.shouldMovementBeInhibited);
            }
        }

        /// <summary>A villager: an animated entity spawned from its model (an animator with a skinned body), whose
        /// sediment coat measures the puddles around its feet with a 1 m query box, and whose movement frozen sediment can hold.</summary>
        sealed class Villager
        {
            public EntityAnimated entity;
            public EntityComponentSedimentCoat coat;
            public EntityComponentSedimentMovementInhibitor inhibitor;

            public static Villager Place(Vector3 position)
            {
                Villager v = new Villager();
                GameObject model = UnityEngine.PrefabAssets.Create("VillagerModel");
                Animator animator = model.AddComponent<Animator>();
                GameObject body = new GameObject("Body");
                body.transform.SetParent(model.transform, false);
                body.AddComponent<SkinnedMeshRenderer>().material = new Material(Shader.Find("HDRP/Lit"));

                GameObject go = LevelContent.NewObject("Villager", position);
                v.entity = go.AddComponent<EntityAnimated>();
                v.entity.spawnFromFbxPrefab = animator;
                v.entity.useDebugDialog = false;
                GameObject coatGo = LevelContent.Child(go, "EntityComponentSedimentCoat", Vector3.zero);
                v.coat = coatGo.AddComponent<EntityComponentSedimentCoat>();
                v.coat.sedimentPuddleQueryVolume = LevelContent.Child(coatGo, "PuddleQuery", new Vector3(0f, 0.5f, 0f)).AddComponent<SedimentPuddleQueryVolume>();
                v.inhibitor = LevelContent.Child(go, "EntityComponentSedimentMovementInhibitor", Vector3.zero).AddComponent<EntityComponentSedimentMovementInhibitor>();
                go.SetActive(true);
                return v;
            }
        }
    }
}
