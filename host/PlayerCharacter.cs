// The game's player character, composed in code as its prefab would hold it: an EntityPlayer whose model (an
// Animator over a biped skeleton) is spawned from an fbx prefab, driven by EntityComponentMasterPlayerController ->
// StateDrivenCharacterBase with its state-controller prefab, the IK manager, the interaction controller, the feature
// detector, the ladder climber and the sediment coat the character reads every frame, and the collider parents it
// switches per posture, and what the game's other components read on the player (charge power, traversal and movement
// components, item controller, points of interest, stalker target, footsteps and biped audio). Fields are set as a
// designer sets them in the inspector; the state-driven character's tuning is a plain walk/run set.
using System.Collections.Generic;
using System.Reflection;
using Brivatia;
using brivatia;
using RootMotion.FinalIK;
using UnityEngine;

namespace Host
{
    public static class PlayerCharacter
    {
        /// <summary>The bones of the model's skeleton, by the skeleton definition's default names (prefix and postfix
        /// added), each under its parent.</summary>
        static readonly string[,] s_Bones =
        {
            { "ROOT", null },
            { "hips", "ROOT" },
            { "spine_1", "hips" },
            { "spine_3", "spine_1" },
            { "spine_4", "spine_3" },
            { "spine_5", "spine_4" },
            { "head", "spine_5" },
            { "L_shoulder", "spine_4" },
            { "L_arm", "L_shoulder" },
            { "L_elbow", "L_arm" },
            { "L_hand", "L_elbow" },
            { "R_shoulder", "spine_4" },
            { "R_arm", "R_shoulder" },
            { "R_elbow", "R_arm" },
            { "R_hand", "R_elbow" },
            { "R_hand_prop", "R_hand" },
            { "L_leg", "hips" },
            { "L_knee", "L_leg" },
            { "L_foot", "L_knee" },
            { "L_ball", "L_foot" },
            { "R_leg", "hips" },
            { "R_knee", "R_leg" },
            { "R_foot", "R_knee" },
            { "R_ball", "R_foot" },
            { "attach", "ROOT" },
            { "M_back_prop", "spine_4" },
            { "L_hip_prop", "hips" },
        };

        /// <summary>The player prefab, as the entity bank holds it under its asset tag; the game spawns it.</summary>
        public static EntityPlayer Build(string name)
        {
            GameObject go = PrefabAssets.Create(name);
            go.tag = "Player";
            EntityPlayer player = go.AddComponent<EntityPlayer>();
            player.useDebugDialog = false;
            player.assetTagID = PrefabAssets.Create("PlayerAssetTag").AddComponent<AssetTagID>();
            player.runtimeAnimatorController = NewAnimatorController();

            GameObject ik = BootAssets.Child(go, "EntityComponentIKManagerBiped");
            EntityComponentIKManagerBiped ikManager = ik.AddComponent<EntityComponentIKManagerBiped>();
            ikManager.ignoredLayers = new List<string>();
            ikManager.lookIKBoneHierarchy = new List<BipedSkeletonDefinition.eBone>();
            ikManager.bipedSkeletonInstance = NewSkeleton(ik);
            player.spawnFromFbxPrefab = NewModelPrefab(ikManager.bipedSkeletonInstance.definition);
            ikManager.bipedIKManager = NewBipedIK(ik);

            EntityComponentInteractionControllerPlayer interaction = BootAssets.Child(go, "EntityComponentInteractionController").AddComponent<EntityComponentInteractionControllerPlayer>();
            EntityComponentFeatureDetector featureDetector = BootAssets.Child(go, "EntityComponentFeatureDetector").AddComponent<EntityComponentFeatureDetector>();
            featureDetector.featureDetectionParameters = BootAssets.Child(featureDetector.gameObject, "FeatureDetectionParameters").AddComponent<FeatureDetectionParameters>();
            EntityComponentSedimentCoat coat = BootAssets.Child(go, "EntityComponentSedimentCoat").AddComponent<EntityComponentSedimentCoat>();
            coat.sedimentPuddleQueryVolume = NewPuddleQuery(coat.gameObject);

            StateDrivenCharacterBase character = BootAssets.Child(go, "StateDrivenCharacter").AddComponent<StateDrivenCharacterBase>();
            character.owningEntity = player;
            character.owningTransform = go.transform;
            character.stateControllerPrefab = NewStateControllerPrefab();
            character.ikManager = ikManager;
            character.interactionController = interaction;
            character.featureDetector = featureDetector;
            character.sedimentCoat = coat;
            ColliderParents(go, character);
            Tune(character);

            EntityComponentLadderClimber ladderClimber = BootAssets.Child(go, "EntityComponentLadderClimber").AddComponent<EntityComponentLadderClimber>();
            ladderClimber.stateDrivenCharacterBase = character;
            character.ladderClimber = ladderClimber;

            EntityComponentMasterPlayerController controller = BootAssets.Child(go, "EntityComponentMasterPlayerController").AddComponent<EntityComponentMasterPlayerController>();
            controller.stateDrivenCharacter = character;

            AddChargePower(go, character, ikManager, interaction);
            AddMovers(go, character);
            AddTraversalParameters(player.runtimeAnimatorController, character);
            AddItemController(go, character, ikManager);
            AddSensesAndSounds(go, character, ikManager, interaction);
            return player;
        }

        /// <summary>The sediment coat's query box: 1 m, its centre half a metre above the feet.</summary>
        static SedimentPuddleQueryVolume NewPuddleQuery(GameObject coat)
        {
            GameObject go = BootAssets.Child(coat, "SedimentPuddleQueryVolume");
            go.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            return go.AddComponent<SedimentPuddleQueryVolume>();
        }

        /// <summary>The charge power, as its inspector holds it: the light it casts (a child, at chest height), the IK
        /// manager whose skeleton carries the arm gauges, the gauges and the blue, red and purple effects, and its
        /// communication asset with the words the player can say. The character and the interaction controller point
        /// at it.</summary>
        static void AddChargePower(GameObject root, StateDrivenCharacterBase character, EntityComponentIKManagerBiped ikManager, EntityComponentInteractionControllerPlayer interaction)
        {
            GameObject go = BootAssets.Child(root, "EntityComponentChargePower");
            EntityComponentChargePower power = go.AddComponent<EntityComponentChargePower>();
            GameObject light = BootAssets.Child(go, "ChargeLight");
            light.transform.localPosition = new Vector3(0f, 1.2f, 0.3f);
            power.chargeLight = light.AddComponent<Light>();
            BootAssets.SetSerialized(power, "ikManager", ikManager);
            BootAssets.SetSerialized(power, "gauge", BootAssets.Child(go, "Gauge").transform);
            BootAssets.SetSerialized(power, "UpperArmGauge", BootAssets.Child(go, "UpperArmGauge").transform);
            foreach (string fx in new[] { "BluePowerFX", "RedPowerFX", "PurplePowerFX" })
            {
                BootAssets.SetSerialized(power, fx, BootAssets.Child(go, fx).AddComponent<ParticleSystem>());
            }
            CommunicationSequenceManager talk = ScriptableObject.CreateInstance<CommunicationSequenceManager>();
            talk.name = "PlayerCommunicationSequenceManager";
            talk.sequences = NewVocabulary();
            BootAssets.SetSerialized(power, "communicationSequenceManager", talk);
            character.chargePower = power;
            BootAssets.SetSerialized(interaction, "chargePower", power);
        }

        /// <summary>The words of the communication asset: one per three-letter pattern of the letters the charge power
        /// gives (blue, red, purple; a red burst is no letter), each named by its letters (`BRB`), each letter shown half
        /// a second when a talker says the word.</summary>
        static CommunicationSequence[] NewVocabulary()
        {
            CommunicationSequence.Power[] letters = { CommunicationSequence.Power.BlueCharge, CommunicationSequence.Power.RedCharge, CommunicationSequence.Power.PurpleCharge };
            const string names = "BRP";
            CommunicationSequence[] words = new CommunicationSequence[27];
            for (int i = 0; i < words.Length; i++)
            {
                CommunicationSequence word = ScriptableObject.CreateInstance<CommunicationSequence>();
                word.sequence = new[] { letters[i / 9], letters[i / 3 % 3], letters[i % 3] };
                word.durations = new[] { 0.5f, 0.5f, 0.5f };
                word.name = new string(new[] { names[i / 9], names[i / 3 % 3], names[i % 3] });
                words[i] = word;
            }
            return words;
        }

        /// <summary>The traversal and movement components the character reads: timeline user, sidling, slip-slide,
        /// swimming (turning a yaw and a pitch pivot under the player's root, the pitch one standing for the model's
        /// facing), sediment climbing (its animator hashes, which the editor bakes from the names), the sediment movement
        /// inhibitor (frozen sediment holding the player; both climbers read it), river movement, path following and
        /// exhaustion. Their ground masks take every layer.</summary>
        static void AddMovers(GameObject root, StateDrivenCharacterBase character)
        {
            character.timelineUser = BootAssets.Child(root, "EntityComponentTimelineUser").AddComponent<EntityComponentTimelineUser>();
            character.sidler = BootAssets.Child(root, "EntityComponentSidling").AddComponent<EntityComponentSidling>();
            character.slipSlide = BootAssets.Child(root, "EntityComponentSlipSlide").AddComponent<EntityComponentSlipSlide>();
            character.slipSlide.detectFloorMask = ~0;

            EntityComponentFluidSwimmer swimmer = BootAssets.Child(root, "EntityComponentFluidSwimmer").AddComponent<EntityComponentFluidSwimmer>();
            swimmer.stateDrivenCharacterBase = character;
            swimmer.swimmingYawTransform = BootAssets.Child(root, "SwimmingYaw").transform;
            swimmer.swimmingPitchTransform = BootAssets.Child(swimmer.swimmingYawTransform.gameObject, "SwimmingPitch").transform;
            swimmer.playerModelTransform = swimmer.swimmingPitchTransform;
            swimmer.waterDepthGroundMask = ~0;
            character.fluidSwimmer = swimmer;

            EntityComponentSedimentClimber climber = BootAssets.Child(root, "EntityComponentSedimentClimber").AddComponent<EntityComponentSedimentClimber>();
            BootAssets.SetSerialized(climber, "animTriggerLadderActionStartHash", Animator.StringToHash(climber.animTriggerLadderActionStart));
            BootAssets.SetSerialized(climber, "animTriggerLadderActionEndHash", Animator.StringToHash(climber.animTriggerLadderActionEnd));
            BootAssets.SetSerialized(climber, "animTriggerLadderUpHash", Animator.StringToHash(climber.animTriggerLadderUp));
            BootAssets.SetSerialized(climber, "animTriggerLadderDownHash", Animator.StringToHash(climber.animTriggerLadderDown));
            BootAssets.SetSerialized(climber, "animBoolShouldEndSedimentLadderClimbHash", Animator.StringToHash(climber.animBoolShouldEndSedimentLadderClimb));
            BootAssets.SetSerialized(climber, "animContextIntLadderMountHash", Animator.StringToHash(climber.animContextIntLadderMount));
            character.sedimentClimber = climber;
            character.sedimentMovementInhibitor = BootAssets.Child(root, "EntityComponentSedimentMovementInhibitor").AddComponent<EntityComponentSedimentMovementInhibitor>();

            BootAssets.Child(root, "EntityComponentRiverMovement").AddComponent<EntityComponentRiverMovement>();
            character.pathFollower = BootAssets.Child(root, "EntityComponentPathFollower").AddComponent<EntityComponentPathFollower>();
            EntityComponentExhaustionControl exhaustion = BootAssets.Child(root, "EntityComponentExhaustionControl").AddComponent<EntityComponentExhaustionControl>();
            exhaustion.stateDrivenCharacterBase = character;
            exhaustion.enableAutoExhaustion = true;
        }

        /// <summary>The item controller with its item-manager prefab (the carried items), aiming from chest height
        /// toward a target a metre ahead.</summary>
        static void AddItemController(GameObject root, StateDrivenCharacterBase character, EntityComponentIKManagerBiped ikManager)
        {
            GameObject go = BootAssets.Child(root, "EntityComponentItemController");
            EntityComponentItemController items = go.AddComponent<EntityComponentItemController>();
            items.characterItemManagerPrefab = PrefabAssets.Create("PlayerItems").AddComponent<CharacterItemManager>();
            AddCarriedItems(items.characterItemManagerPrefab);
            items.stateDrivenCharacterBase = character;
            items.ikManager = ikManager;
            items.aimCentre = BootAssets.Child(go, "AimCentre").transform;
            items.aimCentre.localPosition = new Vector3(0f, 1.4f, 0f);
            items.aimTarget = BootAssets.Child(items.aimCentre.gameObject, "AimTarget");
            items.aimTarget.transform.localPosition = Vector3.forward;
            character.itemController = items;
        }

        /// <summary>The items the player carries, in the item manager's cycle order, with the pieces their own code reads:
        /// a torch with its light, an umbrella with its pivot and its right and wrong sides, an outfit of one garment on
        /// the back, a coffee with its smoke (found by the coffee pickups and machines through its named reference
        /// `Coffee`), a baby on its pivot, a lamp helmet on the head with its lamp and the point of interest it aims (off
        /// until it aims it), and the sculpting tool, which aims from the hand.</summary>
        static void AddCarriedItems(CharacterItemManager manager)
        {
            CharacterItemTorch torch = CarriedItem<CharacterItemTorch>(manager, "Torch", CharacterItemBase.eAimStyle.TorchStyleAim);
            GameObject torchLight = BootAssets.Child(torch.visualParent.gameObject, "TorchLight");
            torchLight.AddComponent<Light>();
            BootAssets.SetSerialized(torch, "disableWhenInteracting", torchLight);

            CharacterItemUmbrella umbrella = CarriedItem<CharacterItemUmbrella>(manager, "Umbrella", CharacterItemBase.eAimStyle.UmbrellaStyleAim);
            umbrella.pivot = BootAssets.Child(umbrella.visualParent.gameObject, "Pivot").transform;
            BootAssets.SetSerialized(umbrella, "umbrellaRightSide", BootAssets.Child(umbrella.pivot.gameObject, "RightSide"));
            BootAssets.SetSerialized(umbrella, "umbrellaWrongSide", BootAssets.Child(umbrella.pivot.gameObject, "WrongSide"));

            CharacterItemOutfit outfit = CarriedItem<CharacterItemOutfit>(manager, "Outfit", CharacterItemBase.eAimStyle.None);
            CharacterItemOutfit.OutfitItem garment = new CharacterItemOutfit.OutfitItem();
            garment.visuals = outfit.visualParent;
            garment.visuals.gameObject.SetActive(false);
            garment.attachedTo = BipedSkeletonDefinition.eBone.Spine4;
            outfit.garments.Add(garment);
            outfit.visualParent = null;

            CharacterItemCoffee coffee = CarriedItem<CharacterItemCoffee>(manager, "Coffee", CharacterItemBase.eAimStyle.CoffeeStyleAim);
            BootAssets.SetSerialized(coffee, "smoke", BootAssets.Child(coffee.visualParent.gameObject, "Smoke").AddComponent<ParticleSystem>().gameObject);
            NamedReference coffeeName = ScriptableObject.CreateInstance<NamedReference>();
            coffeeName.name = "Coffee";
            coffee.gameObject.AddComponent<NamedReferenceInstance>().namedReference = coffeeName;

            CharacterItemBaby baby = CarriedItem<CharacterItemBaby>(manager, "Baby", CharacterItemBase.eAimStyle.None);
            BootAssets.SetSerialized(baby, "pivot", BootAssets.Child(baby.visualParent.gameObject, "Pivot").transform);

            CharacterItemLampHelmet helmet = CarriedItem<CharacterItemLampHelmet>(manager, "LampHelmet", CharacterItemBase.eAimStyle.None);
            helmet.attachedTo = BipedSkeletonDefinition.eBone.Head;
            BootAssets.Child(helmet.visualParent.gameObject, "Lamp").AddComponent<Light>();
            POIBase lampTarget = BootAssets.Child(helmet.gameObject, "LampTarget").AddComponent<POIBase>();
            lampTarget.enabled = false;
            BootAssets.SetSerialized(helmet, "aimTarget", lampTarget.transform);

            CharacterItemSculptingTool tool = CarriedItem<CharacterItemSculptingTool>(manager, "SculptingTool", CharacterItemBase.eAimStyle.SculptingToolStyleAim);
            tool.aimTransform = tool.visualParent;
        }

        /// <summary>A carried-item prefab, added to the item manager: its item definition (a prefab asset named by its item
        /// ID, as the game-status item manager's catalogue holds it), its aim style, and its visuals, in the right hand
        /// (shown while in use).</summary>
        static T CarriedItem<T>(CharacterItemManager manager, string id, CharacterItemBase.eAimStyle aimStyle) where T : CharacterItemBase
        {
            GameObject go = PrefabAssets.Create(id + "Item");
            T item = go.AddComponent<T>();
            item.itemDefinition = PrefabAssets.Create(id).AddComponent<GameItemDefinition>();
            item.aimStyle = aimStyle;
            item.visualParent = BootAssets.Child(go, id + "Visual").transform;
            manager.itemPrefabs.Add(item);
            return item;
        }

        /// <summary>The player's points-of-interest manager, the target a stalker attacks, the footstep detector on the
        /// skeleton's feet, and the biped audio with its footstep event.</summary>
        static void AddSensesAndSounds(GameObject root, StateDrivenCharacterBase character, EntityComponentIKManagerBiped ikManager, EntityComponentInteractionControllerPlayer interaction)
        {
            EntityComponentPOIManager poi = BootAssets.Child(root, "EntityComponentPOIManager").AddComponent<EntityComponentPOIManager>();
            poi.character = POIBase.eCharacter.Player;
            poi.interactionController = interaction;
            character.poiManager = poi;

            EntityComponentStalkerAttackTargetPlayer target = BootAssets.Child(root, "EntityComponentStalkerAttackTargetPlayer").AddComponent<EntityComponentStalkerAttackTargetPlayer>();
            target.stateDrivenCharacterBase = character;
            character.attackTargetPlayer = target;

            EntityComponentFootstepDetector feet = BootAssets.Child(root, "EntityComponentFootstepDetector").AddComponent<EntityComponentFootstepDetector>();
            feet.bipedSkeletonRuntimeInstance = ikManager.bipedSkeletonInstance;
            feet.layersToCheck = ~0;

            EntityComponentBipedAudio audio = BootAssets.Child(root, "EntityComponentBipedAudio").AddComponent<EntityComponentBipedAudio>();
            AK.Wwise.Event footstep = new AK.Wwise.Event();
            BootAssets.SetSerialized(footstep, "objectName", "Play_Footsteps");
            BootAssets.SetSerialized(audio, "footstepEvent", footstep);
            BootAssets.SetSerialized(audio, "bipedSkeletonRuntimeInstance", ikManager.bipedSkeletonInstance);
        }

        /// <summary>The collider parents the character switches on and off as its posture changes (and tilts to the
        /// floor when crawling), under the player's root. The colliders they would hold are left out: the stand-in
        /// physics solves nothing and the game reads only the parents.</summary>
        static void ColliderParents(GameObject root, StateDrivenCharacterBase character)
        {
            character.walkingCollider = BootAssets.Child(root, "WalkingCollider");
            character.runningCollider = BootAssets.Child(root, "RunningCollider");
            character.crouchingCollider = BootAssets.Child(root, "CrouchingCollider");
            character.crawlingCollider = BootAssets.Child(root, "CrawlingCollider");
        }

        /// <summary>The model the entity spawns: an Animator over the biped skeleton.</summary>
        static Animator NewModelPrefab(BipedSkeletonDefinition names)
        {
            GameObject root = PrefabAssets.Create("PlayerModel");
            Animator animator = root.AddComponent<Animator>();
            Dictionary<string, GameObject> bones = new Dictionary<string, GameObject>();
            for (int i = 0; i < s_Bones.GetLength(0); i++)
            {
                string bone = s_Bones[i, 0];
                string parent = s_Bones[i, 1];
                bones[bone] = BootAssets.Child(parent == null ? root : bones[parent], names.prefix + bone + names.postfix);
            }
            return animator;
        }

        /// <summary>The model's animator controller in its plainest form: no states or clips, only the parameters the
        /// player's components send. The state's animator variables send each of their floats and bools under its own
        /// name (StateDrivenCharacterAnimatorVars.ApplyToAnimator; disableAll is a setting, not sent); the player status
        /// sends the impact and death ones, the interaction animation the interaction direction, and the character the
        /// start and end triggers of each high-level action it changes to and from (named as GetHighLevelActionTriggerName
        /// names them; fired only where declared).</summary>
        static RuntimeAnimatorController NewAnimatorController()
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.name = "PlayerAnimatorController";
            foreach (FieldInfo f in typeof(StateDrivenCharacterAnimatorVars).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType == typeof(float))
                {
                    controller.AddParameter(f.Name, AnimatorControllerParameterType.Float);
                }
                else if (f.FieldType == typeof(bool) && f.Name != nameof(StateDrivenCharacterAnimatorVars.disableAll))
                {
                    controller.AddParameter(f.Name, AnimatorControllerParameterType.Bool);
                }
            }
            controller.AddParameter("impact_side", AnimatorControllerParameterType.Float);
            controller.AddParameter("impact_front", AnimatorControllerParameterType.Float);
            controller.AddParameter("death_anim_index", AnimatorControllerParameterType.Int);
            controller.AddParameter("trigger_death", AnimatorControllerParameterType.Trigger);
            controller.AddParameter("interaction_direction", AnimatorControllerParameterType.Float);
            for (StateDrivenCharacterBase.eHighLevelAction action = StateDrivenCharacterBase.eHighLevelAction.OnFoot; action < StateDrivenCharacterBase.eHighLevelAction.Total; action++)
            {
                controller.AddParameter("trigger_" + action + "_start", AnimatorControllerParameterType.Trigger);
                controller.AddParameter("trigger_" + action + "_end", AnimatorControllerParameterType.Trigger);
            }
            return controller;
        }

        /// <summary>The parameters the ladder climber, sidling, slip-slide and sediment climber send, under the names
        /// their own anim fields hold: their action triggers, the intent and end bools, the context ints. The two
        /// climbers send the same names, and slip-slide ends with a fall under its end trigger: a name is declared
        /// once.</summary>
        static void AddTraversalParameters(RuntimeAnimatorController controller, StateDrivenCharacterBase c)
        {
            EntityComponentLadderClimber ladder = c.ladderClimber;
            EntityComponentSedimentClimber sediment = c.sedimentClimber;
            HashSet<string> declared = new HashSet<string>();
            AddParameters(controller, declared, AnimatorControllerParameterType.Trigger,
                ladder.animTriggerLadderActionStart, ladder.animTriggerLadderActionEnd,
                sediment.animTriggerLadderActionStart, sediment.animTriggerLadderActionEnd,
                c.sidler.animTriggerActionStart, c.sidler.animTriggerActionEnd,
                c.slipSlide.animTriggerActionStart, c.slipSlide.animTriggerActionEnd, c.slipSlide.animTriggerActionEndsWithFall);
            AddParameters(controller, declared, AnimatorControllerParameterType.Bool,
                ladder.animTriggerLadderUp, ladder.animTriggerLadderDown,
                sediment.animTriggerLadderUp, sediment.animTriggerLadderDown, sediment.animBoolShouldEndSedimentLadderClimb,
                c.sidler.animTriggerActionLeft, c.sidler.animTriggerActionRight, c.slipSlide.animTriggerActionSlide180);
            AddParameters(controller, declared, AnimatorControllerParameterType.Int,
                ladder.animContextIntLadderMount, sediment.animContextIntLadderMount, c.sidler.animContextInt, c.slipSlide.animContextInt);
        }

        static void AddParameters(RuntimeAnimatorController controller, HashSet<string> declared, AnimatorControllerParameterType type, params string[] names)
        {
            foreach (string name in names)
            {
                if (declared.Add(name))
                {
                    controller.AddParameter(name, type);
                }
            }
        }

        /// <summary>The skeleton definition and its runtime instance, on the IK manager's object.</summary>
        static BipedSkeletonRuntimeInstance NewSkeleton(GameObject ik)
        {
            GameObject go = BootAssets.Child(ik, "BipedSkeleton");
            BipedSkeletonRuntimeInstance skeleton = go.AddComponent<BipedSkeletonRuntimeInstance>();
            skeleton.definition = go.AddComponent<BipedSkeletonDefinition>();
            skeleton.boneReferences = new List<BipedSkeletonRuntimeInstance.BoneReference>();
            return skeleton;
        }

        /// <summary>The biped IK manager with its full-body and aim solvers and one IK limb per part, each with the eased
        /// weight its goal moves by (in and out at 4 a second: a chosen value).</summary>
        static BipedIKManager NewBipedIK(GameObject ik)
        {
            GameObject go = BootAssets.Child(ik, "BipedIKManager");
            go.SetActive(false);
            BipedIKManager biped = go.AddComponent<BipedIKManager>();
            biped.limbs = new List<BipedIKManager.LimbData>();
            for (int part = 0; part < (int)BipedIKLerp.eIKPart.Total; part++)
            {
                BipedIKManager.LimbData limb = new BipedIKManager.LimbData();
                limb.part = (BipedIKLerp.eIKPart)part;
                limb.target = BootAssets.Child(go, "Goal_" + limb.part).AddComponent<LerpableValue>();
                limb.target.changeUpRate = 4f;
                limb.target.changeDownRate = 4f;
                biped.limbs.Add(limb);
            }
            biped.fullBodyBipedIK = go.AddComponent<FullBodyBipedIK>();
            biped.aimIK = go.AddComponent<AimIK>();
            biped.allowDebug = false;
            go.SetActive(true);
            return biped;
        }

        /// <summary>The state-controller prefab: one on-foot blended-movement state, with the animator variables it
        /// sends.</summary>
        static StateControllerCharacter NewStateControllerPrefab()
        {
            GameObject root = PrefabAssets.Create("PlayerStateController");
            StateControllerCharacter controller = root.AddComponent<StateControllerCharacter>();
            GameObject onFoot = BootAssets.Child(root, "OnFoot");
            StateCharacterBlendedMovement state = onFoot.AddComponent<StateCharacterBlendedMovement>();
            onFoot.AddComponent<StateDrivenCharacterAnimatorVars>();
            controller.initialState = state;
            return controller;
        }

        /// <summary>The inspector values of the state-driven character: direct control with root motion applied in its
        /// update, floor rays, stick thresholds, walk and run speeds, turn rates and damp times.</summary>
        static void Tune(StateDrivenCharacterBase c)
        {
            c.controlMode = StateDrivenCharacterBase.eControlMode.DirectControl;
            c.rootMotionUpdateMode = StateDrivenCharacterBase.eRootMotionUpdateMode.OnUpdate;
            c.groundCheckLayerMask = ~0;
            c.collisionCheckLayerMask = ~0;
            c.groundRayCastOffsets = new List<Vector3> { Vector3.zero };
            c.groundRayCastOffsetsWhenCrawling = new List<Vector3> { Vector3.zero };
            c.standUpRayCastOffsets = new List<Vector3> { Vector3.zero };
            c.standUpRayCastLength = 1.8f;
            c.defaultSphereCastRadius = 0.2f;
            c.maxFloorSearchDistance = 4f;
            c.standingCapsuleRadius = 0.2f;
            c.standingCapsuleHeight = 1.78f;
            c.crouchCapsuleRadius = 0.2f;
            c.crouchCapsuleHeight = 1.2f;
            c.crawlingCapsuleRadius = 0.2f;
            c.crawlingCapsuleHeight = 0.6f;

            c.inputRequiredForIdle = 0.1f;
            c.inputRequiredForWalk = 0.2f;
            c.inputRequiredForRun = 0.8f;
            c.inputRequiredForIdleWhenCrouched = 0.1f;
            c.inputRequiredForWalkWhenCrouched = 0.2f;
            c.inputRequiredForRunWhenCrouched = 0.8f;
            c.walk = 1f;
            c.fastWalk = 1.5f;
            c.jog = 2.5f;
            c.run = 3.5f;
            c.sprint = 5f;
            c._walkTargetSpeed = 1.2f;
            c._runTargetSpeed = 3.5f;
            c.minSpeedForRun = 2f;
            c._limitInputWhenWalkingEnforced = 1.2f;
            c.runThreshold = 0.8f;
            c.locoAcceleration = 4f;
            c.locoDeceleration = 6f;
            c.locoDecelerationWhenTurning = 8f;
            c.currentForwardIntentUnrestrictedRate = 4f;
            c.crouchAnimVariableMax = 0.5f;
            c.crouchSmoothDampTimeInOut = new Vector2(0.2f, 0.2f);
            c.stumbleLerp = new Vector2(1f, 1f);

            c.turn180ThresholdAngle = 150f;
            c.startPivotIntentThesholdAngle = 60f;
            c.endPivotIntentThesholdAngle = 20f;
            c.yawIntentSmoothTime = 0.1f;
            c.turn90ThresholdAngle = 80f;
            c.turnRateRange0To180 = new Vector2(180f, 540f);
            c.walkTurnRateRange0To180 = new Vector2(180f, 540f);
            c.sprintTurnRateRange0To180 = new Vector2(90f, 270f);
            c.walkTurnRateDampTime = 0.1f;
            c.fastWalkTurnRateDampTime = 0.1f;
            c.jogTurnRateDampTime = 0.1f;
            c.runTurnRateDampTime = 0.15f;
            c.sprintTurnRateDampTime = 0.2f;
            c.currentVerticalSpeedDampTime = 0.1f;
            c.currentHorizontalSpeedDampTime = 0.1f;
            c.dampedCurrentVerticalAccelerationDampTime = 0.1f;
            c.distanceFromFloorDampTimeFall = 0.1f;
            c.distanceFromFloorDampTimeLand = 0.05f;
            c.accelerationSmoothDampTimeWhenIncreasing = 0.2f;
            c.accelerationSmoothDampTimeWhenDecreasing = 0.2f;
            c.becomeExhaustedWhenAboveSpeed = 4f;
            c.disableAimAboveSpeed = 3f;
        }
    }
}
