// Points of interest, look-at and moods: which POI a character looks at, and mood switching.
using System.Collections.Generic;
using System.Reflection;
using brivatia;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class PointsOfInterestTests
    {
        /// <summary>
        /// A character placed in the level at the origin facing +z, with its POI manager on its own object (the app's
        /// player settings carry the look settings per POI priority).
        /// </summary>
        static EntityComponentPOIManager PlaceCharacter(POIBase.eCharacter character)
        {
            GameObject root = new GameObject("Bento");
            root.SetActive(false);
            EntityBase entity = root.AddComponent<EntityBase>();
            entity.useDebugDialog = false;
            EntityComponentPOIManager poiManager = BootAssets.Child(root, "EntityComponentPOIManager").AddComponent<EntityComponentPOIManager>();
            poiManager.character = character;
            root.SetActive(true);
            return poiManager;
        }

        static POIBase PlacePOI(string name, Vector3 position, POIBase.eCharacter character, POIBase.ePriority priority = POIBase.ePriority.Medium)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            POIBase poi = go.AddComponent<POIBase>();
            poi.character = character;
            poi.priority = priority;
            return poi;
        }

        /// <summary>The player, facing +z, looks at a point of interest for the player, up and to the right of its head.</summary>
        [Fact]
        public void PlayerLooksAtTheNearbyPointOfInterestWithItsYawAndPitch()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityComponentPOIManager player = game.Player.GetEntityComponent<EntityComponentPOIManager>();
                Vector3 head = game.Player.GetEntityComponent<EntityComponentIKManagerBiped>().bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Head).transform.position;
                // One metre right, up and forward of the head: yaw is atan2(1, 1) = 45° and pitch
                // is atan(1 / √2) ≈ 35.264°.
                POIBase poster = PlacePOI("Poster", head + Vector3.one, POIBase.eCharacter.Player);
                game.Frames(4);

                Assert.Same(poster, player.lookTargetPOI);
                Transform target;
                Assert.True(player.GetCurrentPOILook(out target));
                Assert.Same(poster.transform, target);
                Assert.Equal(45f, player.currentPOIYaw, 2);
                Assert.Equal(35.264f, player.currentPOIPitch, 2);
            }
        }

        [Fact]
        public void HigherPriorityPointOfInterestTakesTheLookAndHidesLowerOnes()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityComponentPOIManager bento = PlaceCharacter(POIBase.eCharacter.Bento);
                // Both points sit 3 m ahead and 2 m to either side, so only their priority decides
                // which one wins.
                PlacePOI("Bird", new Vector3(-2f, 1.6f, 3f), POIBase.eCharacter.Bento, POIBase.ePriority.Low);
                POIBase fire = PlacePOI("Fire", new Vector3(2f, 1.6f, 3f), POIBase.eCharacter.Bento, POIBase.ePriority.High);
                game.Frames(4);

                Assert.Same(fire, bento.lookTargetPOI);
                // The Low point is dropped from the relevant list, leaving only the High one.
                Assert.Single(bento.visuallyRelevantPOIs);
            }
        }

        [Theory]
        [InlineData(POIBase.eCharacter.Bento, true)]
        [InlineData(POIBase.eCharacter.Sarah, false)]
        [InlineData(POIBase.eCharacter.Player, true)]
        public void PointOfInterestIsNoticedByTheCharactersItNamesAndPlayerPointsByEveryone(POIBase.eCharacter poiFor, bool noticed)
        {
            using (BootedGame game = new BootedGame())
            {
                EntityComponentPOIManager bento = PlaceCharacter(POIBase.eCharacter.Bento);
                // The sign is 3 m straight ahead; only the character it names decides whether
                // Bento notices it. A Sarah sign is ignored, but a Player sign is noticed by
                // everyone.
                POIBase poi = PlacePOI("Sign", new Vector3(0f, 1.6f, 3f), poiFor);
                game.Frames(4);

                Assert.Equal(noticed ? poi : null, bento.lookTargetPOI);
            }
        }

        [Theory]
        [InlineData(POIBase.eMemoryType.Remember, false)]
        [InlineData(POIBase.eMemoryType.NoMemory, true)]
        public void RememberedPointOfInterestIsNotLookedAtAgain(POIBase.eMemoryType memory, bool lookedAtAgain)
        {
            using (BootedGame game = new BootedGame())
            {
                EntityComponentPOIManager bento = PlaceCharacter(POIBase.eCharacter.Bento);
                POIBase statue = PlacePOI("Statue", new Vector3(0f, 1.6f, 3f), POIBase.eCharacter.Bento);
                statue.memoryType = memory;
                game.Frames(4);
                Assert.Same(statue, bento.lookTargetPOI);

                // Deactivating the point drops it as the target; bringing it back tests whether a
                // remembered point stays excluded.
                statue.IsActive = false;
                game.Frames(2);
                Assert.Null(bento.lookTargetPOI);

                statue.IsActive = true;
                game.Frames(2);
                Assert.Equal(lookedAtAgain ? statue : null, bento.lookTargetPOI);
            }
        }

        [Fact]
        public void NewMoodBeginsAsItsWeightRisesAndTheOldOneEndsOnceFadedOut()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityMoodMode calm = MoodPrefab("Calm");
                EntityMoodMode scared = MoodPrefab("Scared");
                GameObject root = new GameObject("Dog");
                // Inactive until the mood list is set, so the manager starts with both prefabs.
                root.SetActive(false);
                root.AddComponent<EntityBase>().useDebugDialog = false;
                EntityComponentMoodManager moods = BootAssets.Child(root, "EntityComponentMoodManager").AddComponent<EntityComponentMoodManager>();
                moods.moodPrefabs = new List<EntityMoodMode> { calm, scared };
                root.SetActive(true);
                game.Frames(70);
                Assert.True(IsLoopPlaying(moods, "Calm"));
                Assert.False(IsLoopPlaying(moods, "Scared"));

                moods.RequestNewMood(scared);
                // Two frames into the switch both loops play, because the old mood is still fading
                // out.
                game.Frames(2);
                Assert.True(IsLoopPlaying(moods, "Scared"));
                Assert.True(IsLoopPlaying(moods, "Calm"));

                // Sixty more frames is enough for Calm's weight to reach zero and its loop to
                // stop.
                game.Frames(60);
                Assert.False(IsLoopPlaying(moods, "Calm"));
                Assert.True(IsLoopPlaying(moods, "Scared"));
            }
        }

        static EntityMoodMode MoodPrefab(string name)
        {
            GameObject prefab = PrefabAssets.Create(name);
            EntityMoodMode mood = prefab.AddComponent<EntityMoodMode>();
            mood.moodData = new List<EntityMoodData> { prefab.AddComponent<EntityMoodDataAudioLooping>() };
            return mood;
        }

        static bool IsLoopPlaying(EntityComponentMoodManager moods, string mood)
        {
            // Relies on each mood instance being a direct child named exactly as its prefab.
            EntityMoodDataAudioLooping loop = moods.transform.Find(mood).GetComponent<EntityMoodDataAudioLooping>();
            // The field is private and read by name. If it is renamed, GetField returns null and
            // GetValue throws.
            return (bool)typeof(EntityMoodDataAudioLooping).GetField("isPlaying", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(loop);
        }
    }
}
