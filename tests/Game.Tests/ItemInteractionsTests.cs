// Character item interactions: the player's interaction controller reaching for and operating scene interactions (toggle switch, activation rules), an NPC operating a slider, placement goals.
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class ItemInteractionsTests
    {
        /// <summary>The player, at the origin facing +z, and its hands: the player interaction controller the character
        /// holds (added as the game adds an entity component at run time where it has none).</summary>
        static EntityComponentInteractionControllerPlayer Hands(BootedGame game)
        {
            Level.Teleport(game.Player, new Vector3(0f, 1f, 0f));
            EntityComponentInteractionControllerPlayer hands = game.Player.GetEntityComponent<EntityComponentInteractionControllerPlayer>();
            return hands ? hands : game.Player.AddNewEntityComponent<EntityComponentInteractionControllerPlayer>();
        }

        static T Interaction<T>(string name, Vector3 position) where T : CharacterItemInteractionBase
        {
            GameObject go = Level.Object(name, position);
            return go.AddComponent<T>();
        }

        static void Press(BootedGame game, KeyCode key, int frames)
        {
            Input.SetKey(key, true);
            game.Frames(frames);
            Input.SetKey(key, false);
        }

        [Fact]
        public void GrabbingAToggleSwitchFlipsItAndTransmitsItsValue()
        {
            using (BootedGame game = new BootedGame())
            {
                Hands(game);
                GameObject lamp = Level.Object("PorchLamp", Vector3.zero);
                GameObject wiring = Level.Object("Wiring", Vector3.zero);
                SceneCommunicatorReceiverActivator activator = wiring.AddComponent<SceneCommunicatorReceiverActivator>();
                activator.id = "porch_light";
                activator.itemsToEnable = new[] { lamp };
                Level.Wake(activator);

                CharacterItemInteractionToggleSwitch toggle = Interaction<CharacterItemInteractionToggleSwitch>("Switch", new Vector3(0f, 1f, 0.7f));
                toggle.operatePose = Level.Object("Pose", toggle.transform.position, toggle.gameObject).AddComponent<IKPoseBase>();
                toggle.rotationTranform = Level.Object("Lever", toggle.transform.position, toggle.gameObject).transform;
                toggle.sceneCommunicatorTransmitter = toggle.gameObject.AddComponent<SceneCommunicatorTransmitter>();
                toggle.sceneCommunicatorTransmitter.id = "porch_light";
                Level.Wake(toggle);
                game.Frames(3);

                Press(game, KeyCode.LeftControl, 10);
                Assert.Same(game.Player, toggle.GetCurrentClient());
                game.Frames(40);
                Assert.False(toggle.IsInUse);
                Assert.Equal(1f, toggle.GetTransmitterData());
                Assert.Equal(45f, Quaternion.Angle(Quaternion.identity, toggle.rotationTranform.localRotation), 2);
                Assert.True(lamp.activeSelf);
                Assert.InRange(game.Player.transform.position.z, 0.3f, 0.7f);

                Press(game, KeyCode.LeftControl, 10);
                game.Frames(40);
                Assert.Equal(0f, toggle.GetTransmitterData());
                Assert.False(lamp.activeSelf);
            }
        }

        /// <summary>A second switch on the same wiring follows the first one's flip (its values arrive each frame of the
        /// lever's swing, as many as its rate gives); using it then flips it back off.</summary>
        [Theory]
        [InlineData(4f)]
        [InlineData(6f)]
        public void ASwitchThatFollowedAnotherIsFlippedBackByItsOwnUse(float leverRate)
        {
            using (BootedGame game = new BootedGame())
            {
                Hands(game);
                CharacterItemInteractionToggleSwitch first = Interaction<CharacterItemInteractionToggleSwitch>("Switch", new Vector3(0f, 1f, 0.7f));
                first.operatePose = Level.Object("Pose", first.transform.position, first.gameObject).AddComponent<IKPoseBase>();
                first.rotationTranform = Level.Object("Lever", first.transform.position, first.gameObject).transform;
                first.sceneCommunicatorTransmitter = first.gameObject.AddComponent<SceneCommunicatorTransmitter>();
                first.sceneCommunicatorTransmitter.id = "hall_light";
                first.animationRate = leverRate;
                Level.Wake(first);
                CharacterItemInteractionToggleSwitch second = Interaction<CharacterItemInteractionToggleSwitch>("Twin switch", new Vector3(10f, 1f, 0.7f));
                second.operatePose = Level.Object("Pose", second.transform.position, second.gameObject).AddComponent<IKPoseBase>();
                second.rotationTranform = Level.Object("Lever", second.transform.position, second.gameObject).transform;
                SceneCommunicatorReceiverInteractionItem wiring = second.gameObject.AddComponent<SceneCommunicatorReceiverInteractionItem>();
                wiring.id = "hall_light";
                wiring.characterItemInteraction = second;
                Level.Wake(second);
                game.Frames(3);

                Press(game, KeyCode.LeftControl, 10);
                game.Frames(40);
                Assert.Equal(1f, first.GetTransmitterData());
                Assert.Equal(1f, second.GetTransmitterData());

                Level.Teleport(game.Player, new Vector3(10f, 1f, 0f));
                game.Frames(3);
                Press(game, KeyCode.LeftControl, 10);
                game.Frames(40);
                Assert.Equal(0f, second.GetTransmitterData());
            }
        }

        /// <summary>A slider-style crank wheel whose range runs one way from its start (0 to 90 degrees clockwise) turns
        /// to the end the player pushes the stick to.</summary>
        [Fact]
        public void ASliderStyleCrankTurnsToTheEndTheStickPushesTo()
        {
            using (BootedGame game = new BootedGame())
            {
                Hands(game);
                CharacterItemInteractionCrankWheel crank = Interaction<CharacterItemInteractionCrankWheel>("Crank", new Vector3(0f, 1f, 0.7f));
                crank.operationMode = CharacterItemInteractionCrankWheel.eOperationMode.HorizontalSliderStyle;
                crank.rotationRange = new Vector2(0f, 90f);
                Level.Wake(crank);
                game.Frames(3);

                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(5);
                Assert.Same(game.Player, crank.GetCurrentClient());
                Input.SetAxis("Horizontal", 1f);
                game.Frames(180);
                Assert.Same(game.Player, crank.GetCurrentClient());
                Assert.Equal(90f, crank.externalAngle, 1);
            }
        }

        /// <summary>An enabler toggles its objects when the player lets go of it after a short click, or after a long
        /// hold when it takes more than short clicks.</summary>
        [Theory]
        [InlineData(true, 10)]
        [InlineData(false, 60)]
        public void AnEnablerTogglesItsObjectsOnRelease(bool shortClickOnly, int heldFrames)
        {
            using (BootedGame game = new BootedGame())
            {
                Hands(game);
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                CharacterItemInteractionEnabler enabler = Interaction<CharacterItemInteractionEnabler>("LampSwitch", new Vector3(0f, 1f, 0.7f));
                Level.Set(enabler, "toToggle", new[] { lamp });
                Level.Set(enabler, "shortClickOnly", shortClickOnly);
                Level.Wake(enabler);
                game.Frames(3);

                Press(game, KeyCode.LeftControl, heldFrames);
                game.Frames(3);
                Assert.True(lamp.activeSelf);
            }
        }

        /// <summary>A drag point or grab point that stays used once used (as it does by default) takes no second use.</summary>
        [Theory]
        [InlineData(typeof(CharacterItemInteractionDragPoint))]
        [InlineData(typeof(CharacterItemInteractionGrabPoint))]
        public void APointUsedOnceTakesNoSecondUse(System.Type type)
        {
            using (BootedGame game = new BootedGame())
            {
                Hands(game);
                CharacterItemInteractionBase point = (CharacterItemInteractionBase)Level.Object("Handle", new Vector3(0f, 1f, 0.7f)).AddComponent(type);
                Level.Wake(point);
                game.Frames(3);

                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(30);
                Assert.Same(game.Player, point.GetCurrentClient());
                Input.SetKey(KeyCode.LeftControl, false);
                game.Frames(60);
                Assert.False(point.IsInUse);
                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(5);
                Assert.False(point.IsInUse);
            }
        }

        /// <summary>A cross slider pushed along an arm past its auto-open threshold and let go (with the stick, or a few
        /// frames after it) runs on to fully open along that arm.</summary>
        [Theory]
        [InlineData(0)]
        [InlineData(5)]
        public void ACrossSliderLetGoPastItsThresholdRunsFullyOpen(int framesAfterStick)
        {
            using (BootedGame game = new BootedGame())
            {
                Hands(game);
                CharacterItemInteractionCrossSlider slider = Interaction<CharacterItemInteractionCrossSlider>("Hatch", new Vector3(0f, 1f, 0.7f));
                slider.pickUpPose = Level.Object("Pose", slider.transform.position, slider.gameObject).AddComponent<IKPoseBase>();
                slider.sliderTransform = Level.Object("Knob", slider.transform.position, slider.gameObject).transform;
                Level.Wake(slider);
                game.Frames(3);

                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(5);
                Assert.Same(game.Player, slider.GetCurrentClient());
                Press(game, KeyCode.D, 40);
                game.Frames(framesAfterStick);
                Input.SetKey(KeyCode.LeftControl, false);
                game.Frames(60);
                Assert.False(slider.IsInUse);
                Assert.Equal(slider.crossRadius, slider.sliderTransform.localPosition.x, 3);
            }
        }

        /// <summary>A carried animated entity is set down again in front of the player, at the item's put-down offset,
        /// back under the object it was placed in.</summary>
        [Fact]
        public void ACarriedAnimatedEntityIsSetDownInFrontOfThePlayer()
        {
            using (BootedGame game = new BootedGame())
            {
                Hands(game);
                GameObject room = Level.Object("Room", new Vector3(3f, 0f, 3f));
                GameObject crate = Level.Object("Crate", new Vector3(0f, 1f, 0.7f), room);
                CharacterItemInteractionAnimatedEntityCarry carry = crate.AddComponent<CharacterItemInteractionAnimatedEntityCarry>();
                carry.carryOnBone = BipedSkeletonDefinition.eBone.Spine4;
                Level.Wake(room.transform);
                game.Frames(3);

                Press(game, KeyCode.LeftControl, 10);
                game.Frames(30);
                Assert.True(carry.IsUserInContactWithItem());
                Assert.NotSame(room.transform, crate.transform.parent);
                Press(game, KeyCode.LeftControl, 10);
                game.Frames(40);
                Assert.Same(room.transform, crate.transform.parent);
                Assert.Equal(0f, Vector3.Distance(new Vector3(0f, 1f, 0.45f), crate.transform.position), 3);
                Assert.False(carry.IsInUse);
            }
        }

        /// <summary>The item must be within the arm's reach of the player's body and in front of the player; an item that
        /// wants to be approached from the front takes only a player coming along its forward direction.</summary>
        [Theory]
        [InlineData(0.7f, 0f, 1f, false, true)]    // in reach, in front
        [InlineData(1.8f, 0f, 1f, false, false)]   // out of reach
        [InlineData(1.8f, 0f, 1.5f, false, true)]  // a longer reach set on the controller
        [InlineData(-0.7f, 0f, 1f, false, false)]  // behind the player
        [InlineData(0.7f, 0f, 1f, true, true)]     // the player comes along the item's forward
        [InlineData(0.7f, 180f, 1f, true, false)]  // the player comes against it
        public void GrabNeedsReachAndFacing(float distance, float itemYaw, float reach, bool fromFront, bool grabbed)
        {
            using (BootedGame game = new BootedGame())
            {
                Hands(game).interactionHorizontalReach = reach;
                CharacterItemInteractionBase item = Interaction<CharacterItemInteractionBase>("Crate", new Vector3(0f, 1f, distance));
                item.transform.rotation = Quaternion.Euler(0f, itemYaw, 0f);
                item.approachItemFromFront = fromFront;
                Level.Wake(item);
                game.Frames(3);

                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(3);
                Assert.Equal(grabbed, item.IsInUse);
            }
        }

        /// <summary>Each input style asks for its own button; grab takes either context button in the default one-button
        /// mode, charging needs the power owned. Letting go ends the use.</summary>
        [Theory]
        [InlineData(CharacterItemInteractionBase.eUserInputStyle.GrabOnly, KeyCode.LeftControl, true)]
        [InlineData(CharacterItemInteractionBase.eUserInputStyle.GrabOnly, KeyCode.Space, true)]
        [InlineData(CharacterItemInteractionBase.eUserInputStyle.SecondaryInteractButton, KeyCode.Space, true)]
        [InlineData(CharacterItemInteractionBase.eUserInputStyle.SecondaryInteractButton, KeyCode.LeftControl, false)]
        [InlineData(CharacterItemInteractionBase.eUserInputStyle.ChargeOnly, KeyCode.LeftAlt, false)]
        public void EachInputStyleGrabsWithItsButton(CharacterItemInteractionBase.eUserInputStyle style, KeyCode key, bool grabbed)
        {
            using (BootedGame game = new BootedGame())
            {
                EntityComponentInteractionControllerPlayer hands = Hands(game);
                CharacterItemInteractionBase item = Interaction<CharacterItemInteractionBase>("Handle", new Vector3(0f, 1f, 0.7f));
                item.inputStyle = style;
                Level.Wake(item);
                game.Frames(3);

                Input.SetKey(key, true);
                game.Frames(3);
                Assert.Equal(grabbed, item.IsInUse);
                Assert.Equal(grabbed, hands.IsItemInteractionInProgress);

                Input.SetKey(key, false);
                game.Frames(3);
                Assert.False(item.IsInUse);
                Assert.False(hands.IsItemInteractionInProgress);
            }
        }

        /// <summary>An item destroyed while the player holds it ends its use, and the hands are free for the next item.</summary>
        [Fact]
        public void AnItemDestroyedInUseFreesTheHandsForTheNext()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityComponentInteractionControllerPlayer hands = Hands(game);
                CharacterItemInteractionBase first = Interaction<CharacterItemInteractionBase>("Handle", new Vector3(0f, 1f, 0.7f));
                Level.Wake(first);
                game.Frames(3);
                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(3);
                Assert.True(first.IsInUse);

                Object.Destroy(first.gameObject);
                game.Frames(3);
                Input.SetKey(KeyCode.LeftControl, false);
                game.Frames(3);
                Assert.False(hands.IsItemInteractionUsingInputInProgress);

                CharacterItemInteractionBase next = Interaction<CharacterItemInteractionBase>("Lever", new Vector3(0f, 1f, 0.7f));
                Level.Wake(next);
                game.Frames(3);
                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(3);
                Assert.True(next.IsInUse);
            }
        }

        /// <summary>An item with no input requirement is used as soon as the player is close enough.</summary>
        [Fact]
        public void ItemWithoutInputIsUsedOnApproach()
        {
            using (BootedGame game = new BootedGame())
            {
                Hands(game);
                CharacterItemInteractionBase item = Interaction<CharacterItemInteractionBase>("Rail", new Vector3(0f, 1f, 3f));
                item.inputStyle = CharacterItemInteractionBase.eUserInputStyle.None;
                Level.Wake(item);
                game.Frames(3);
                Assert.False(item.IsInUse);

                Level.Teleport(game.Player, new Vector3(0f, 1f, 2.3f));
                game.Frames(2);
                Assert.True(item.IsInUse);
            }
        }

        /// <summary>Who may use an item: NPC-only items refuse the player; custom items take only the listed characters.</summary>
        [Theory]
        [InlineData(CharacterItemInteractionBase.eClientBase.NPCOnly, false, false)]
        [InlineData(CharacterItemInteractionBase.eClientBase.PlayerOnly, false, true)]
        [InlineData(CharacterItemInteractionBase.eClientBase.Custom, false, false)]
        [InlineData(CharacterItemInteractionBase.eClientBase.Custom, true, true)]
        public void ClientBaseDecidesWhoMayUseTheItem(CharacterItemInteractionBase.eClientBase clientBase, bool playerListed, bool grabbed)
        {
            using (BootedGame game = new BootedGame())
            {
                Hands(game);
                AssetTagID john = PrefabAssets.Create("John").AddComponent<AssetTagID>();
                game.Player.assetTagID = john;
                CharacterItemInteractionBase item = Interaction<CharacterItemInteractionBase>("Valve", new Vector3(0f, 1f, 0.7f));
                item.clientBase = clientBase;
                if (playerListed)
                {
                    item.customUsers.Add(john);
                }
                Level.Wake(item);
                game.Frames(3);

                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(3);
                Assert.Equal(grabbed, item.IsInUse);
            }
        }

        /// <summary>A non-player user (an NPC's interaction controller) operates the slider it intends without any
        /// input: pushed fully open, or stopped at a target value; the value goes out through the transmitter.</summary>
        [Theory]
        [InlineData(-1f, 1f)]
        [InlineData(0.25f, 0.25f)]
        public void NpcSlidesTheSliderItIntends(float targetValue, float expected)
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 wall = new Vector3(-4f, 1f, -4f);
                CharacterItemInteractionSlider slider = Interaction<CharacterItemInteractionSlider>("Shutter", wall + new Vector3(0f, 0f, 0.6f));
                slider.pickUpPose = Level.Object("Pose", slider.transform.position, slider.gameObject).AddComponent<IKPoseBase>();
                slider.sliderTransform = Level.Object("Handle", slider.transform.position, slider.gameObject).transform;
                slider.sceneCommunicatorTransmitter = slider.gameObject.AddComponent<SceneCommunicatorTransmitter>();
                slider.sceneCommunicatorTransmitter.id = "shutter";
                Level.Wake(slider);
                Transform shutter = Level.Wake(Level.Object("ShutterBlind", Vector3.zero).transform);
                GameObject driverObject = Level.Object("ShutterDriver", Vector3.zero);
                AnimationDriverPosition driver = driverObject.AddComponent<AnimationDriverPosition>();
                driver.id = "shutter";
                driver.target = shutter;
                Level.Wake(driver);

                GameObject prefab = PrefabAssets.Create("Worker");
                EntityBase worker = prefab.AddComponent<EntityBase>();
                GameObject hands = new GameObject("Hands");
                hands.transform.SetParent(prefab.transform, false);
                hands.AddComponent<EntityComponentInteractionController>();
                EntityBase npc = AppManagerSomerville.singleton.gameStatus.entityManager.SpawnEntity(worker, wall, Quaternion.identity);
                game.Frames(3);

                EntityComponentInteractionController controller = npc.GetEntityComponent<EntityComponentInteractionController>();
                controller.SetIntent(slider);
                controller.SetInteractionTargetValue(targetValue);
                game.Frames(150);
                Assert.Same(npc, slider.GetCurrentClient());
                Assert.Equal(expected, slider.GetTransmitterData(), 3);
                Assert.Equal(expected * 2f, slider.sliderTransform.localPosition.y, 3);
                Assert.Equal(expected, shutter.localPosition.y, 3);
            }
        }

        /// <summary>An item that starts by a placement goal taking its style is socketed there on its first updates:
        /// moved onto the goal, parented to it, and the goal transmits 1.</summary>
        [Theory]
        [InlineData("battery", true)]
        [InlineData("fuse", false)]
        public void ItemNearAMatchingPlacementGoalIsSocketed(string style, bool socketed)
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 shelf = new Vector3(5f, 1f, 5f);
                GameObject goalObject = Level.Object("Shelf", shelf);
                PlacementGoal goal = goalObject.AddComponent<PlacementGoal>();
                goal.allowedTypes = new List<string> { "battery" };
                goal.sceneCommunicatorTransmitter = goalObject.AddComponent<SceneCommunicatorTransmitter>();
                goal.sceneCommunicatorTransmitter.id = "shelf_power";
                Level.Wake(goal);
                GameObject meterObject = Level.Object("Meter", Vector3.zero);
                SceneCommunicatorReceiverActivator meter = meterObject.AddComponent<SceneCommunicatorReceiverActivator>();
                meter.id = "shelf_power";
                GameObject powerLight = Level.Object("PowerLight", Vector3.zero);
                meter.itemsToEnable = new[] { powerLight };
                Level.Wake(meter);
                game.Frames(2);

                CharacterItemInteractionBase battery = Interaction<CharacterItemInteractionBase>("Battery", shelf + new Vector3(0.5f, 0f, -0.3f));
                battery.gameObject.AddComponent<PlacementGoalUser>().style = style;
                Level.Wake(battery);
                game.Frames(4);

                Assert.Equal(socketed, battery.IsAttachedToPlacementGoal);
                Assert.Equal(socketed, goal.IsInUse);
                Assert.Equal(socketed, battery.transform.parent == goalObject.transform);
                Assert.Equal(socketed, battery.transform.position == shelf);
                Assert.Equal(socketed, powerLight.activeSelf);
            }
        }
    }
}
