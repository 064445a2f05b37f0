/*
 * Serves as the player's interaction controller. It turns the player's held digital inputs into a
 * chosen interaction style for each item, and it blocks interaction while the character is
 * sliding, falling, mantelling, turning or locked out of input. Input queries are forwarded to the
 * inherited DirectInput_ helpers, using entry 0 of the character's input history. The character
 * component is found lazily and cached on first use, and every character-dependent member reads it
 * through that property. OnInteractionEnd fills an ignore list of items whose interactions ended
 * quickly. FindPotentialInteractions then moves those items to the back of the candidate list.
 */
using Brivatia;
using Brivatia.MathUtils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Rendering;

namespace brivatia {
    public class EntityComponentInteractionControllerPlayer : EntityComponentInteractionController {
        [Header("To set a longer or shorter reach set an arm length reach here")]
        public float interactionHorizontalReach = 1f;
        private StateDrivenCharacterBase _stateDrivenCharacterBase;

        public override float HorizontalReach {
            get { return interactionHorizontalReach; }
        }
        /// <summary>
        /// Reads through the lazy StateDrivenCharacterBase property, so the character is looked
        /// up on first use.
        /// </summary>
        public override float IdleInputDeadZone { get { return StateDrivenCharacterBase.inputRequiredForIdle; } }
        public override float WalkInputDeadZone { get { return StateDrivenCharacterBase.inputRequiredForWalk; } }
        /// <summary>
        /// Holds items whose interaction ended after one second or less, with no duplicates and the
        /// most recent at the end. An interaction that lasts longer than one second empties it.
        /// </summary>
        List<CharacterItemInteractionBase> recentIgnoredInteractions = new List<CharacterItemInteractionBase>();

        /// <summary>
        /// A player-driven controller always reports that it is not under AI control.
        /// </summary>
        public override bool IsUnderAIControl { get { return false; } }

        /// <summary>
        /// Lazily looks up the character under the owner; the members further down read the
        /// character through this property.
        /// </summary>
        protected StateDrivenCharacterBase StateDrivenCharacterBase {
            get {
                // Unity's overloaded null test also treats a destroyed component as null, so a
                // destroyed character is looked up again on the next access.
                if (_stateDrivenCharacterBase == null) {
                    _stateDrivenCharacterBase = owner.GetComponentInChildren<StateDrivenCharacterBase>();
                }

                return _stateDrivenCharacterBase;
            }
        }

        [SerializeField] private EntityComponentChargePower chargePower;

        /// <summary>
        /// Only sets PlayerInterestedLastFrame to true on each non-null candidate. Nothing here
        /// picks, filters or resets the flag.
        /// </summary>
        public override void ReviewPotentialInteractions(List<CharacterItemInteractionBase> potentialInteractions) {
            foreach (var interaction in potentialInteractions) {
                if (interaction)
                    interaction.PlayerInterestedLastFrame = true;
            }
        }

        /// <summary>
        /// Returns the serialized charge component, which is null when none was assigned.
        /// </summary>
        public override EntityComponentChargePower HasOwnChargePower() {
            return chargePower;
        }

        public override EntityComponentChargePower.Power GetActiveCharge() {
            // With no charge component there is no active power, so None is reported.
            if (!chargePower) {
                return EntityComponentChargePower.Power.None;
            }

            return chargePower.currentPower;
        }
        /// <summary>
        /// Checks blue, then red, then purple, and returns the first held charge that the item's
        /// restriction allows. For example, with restriction None and both blue and red held, the
        /// result is ChargeBlue. With RedOnly and only blue held, it returns false with None. The
        /// out value is set on every path.
        /// </summary>
        bool TestForValidCharge(CharacterItemInteractionBase item, out eInteractStyle charge) {
            if (item.chargeRestriction == CharacterItemInteractionBase.eChargeRestriction.None
                || item.chargeRestriction == CharacterItemInteractionBase.eChargeRestriction.BlueOnly) {
                if (AppManagerSomerville.Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput.BluePrimaryChargeActive)) {
                    charge = eInteractStyle.ChargeBlue;
                    return true;
                }
            }

            if (item.chargeRestriction == CharacterItemInteractionBase.eChargeRestriction.None
                || item.chargeRestriction == CharacterItemInteractionBase.eChargeRestriction.RedOnly) {
                if (AppManagerSomerville.Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput.RedSecondaryChargeActive)) {
                    charge = eInteractStyle.ChargeRed;
                    return true;
                }
            }

            if (item.chargeRestriction == CharacterItemInteractionBase.eChargeRestriction.None
                || item.chargeRestriction == CharacterItemInteractionBase.eChargeRestriction.PurpleOnly) {
                if (AppManagerSomerville.Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput.PurpleComboChargeActive)) {
                    charge = eInteractStyle.ChargeCombo;
                    return true;
                }
            }

            charge = eInteractStyle.None;
            return false;
        }
        

        /// <summary>
        /// Precedence runs as follows. An intended interaction that is not ignored is a Grab. A
        /// forced-stop item is None. An owner that is not the player-controlled asset gets None.
        /// Only then does the item's input style decide.
        /// </summary>
        public override eInteractStyle WantsToInteractWith(CharacterItemInteractionBase item, bool ignoreWhenJustCharging = false) {
            if (IntendedInteraction == item && !DoWeIgnoreThisInteraction(item)) {
                return eInteractStyle.Grab;
            }

            if (ForcedStopIntendedInteraction == item) {
                return eInteractStyle.None;
            }
            
            // Prevents input from the controlled player leaking into interactions for other
            // characters that use this controller.
            if(!AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsThePlayerControlledAsset(owner.assetTagID))
            {
                return eInteractStyle.None;
            }

            switch (item.inputStyle) {
                case CharacterItemInteractionBase.eUserInputStyle.ChargeOrGrab:
                    if (AppManagerSomerville.Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput.PrimaryGrabActive)) {
                        return eInteractStyle.Grab;
                    }

                    // With ChargeOrGrab, a held grab wins over any held charge.
                    if (TestForValidCharge(item, out eInteractStyle charge)) {
                        return charge;
                    }

                    break;
                case CharacterItemInteractionBase.eUserInputStyle.GrabToOperateChargeToChargeOnly:
                    if (AppManagerSomerville.Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput.PrimaryGrabActive)) {
                        return eInteractStyle.Grab;
                    }

                    // The ignoreWhenJustCharging flag only matters for this style. A grab still
                    // counts, but a held charge is then not reported.
                    if (!ignoreWhenJustCharging) {
                        if (TestForValidCharge(item, out charge)) {
                            return charge;
                        }
                    }

                    break;
                case CharacterItemInteractionBase.eUserInputStyle.GrabOnly:
                    if (!AppManagerSomerville.Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput.PrimaryGrabActive)) {
                        return eInteractStyle.None;
                    }

                    return eInteractStyle.Grab;
                case CharacterItemInteractionBase.eUserInputStyle.SecondaryInteractButton:
                    // This style reads ContextActionB through Helper_GetInput rather than through
                    // a digital-input test.
                    if (!AppManagerSomerville.Helper_GetInput(InputControllerSomerville.eControlType.ContextActionB)) {
                        return eInteractStyle.None;
                    }

                    return eInteractStyle.Grab;
                case CharacterItemInteractionBase.eUserInputStyle.PrimaryOrSecondaryInteractButton:
                    if (AppManagerSomerville.Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput.PrimaryGrabActive)
                        || AppManagerSomerville.Helper_GetInput(InputControllerSomerville.eControlType.ContextActionB)) {
                        return eInteractStyle.Grab;
                    }

                    break;
                // Items marked for NPC use never respond to player input.
                case CharacterItemInteractionBase.eUserInputStyle.ForNPCUseOnly_DEPRECATING_USE_CLIENTBASE:
                    return eInteractStyle.None;
                case CharacterItemInteractionBase.eUserInputStyle.ChargeOnly:
                    if (TestForValidCharge(item, out charge)) {
                        return charge;
                    }

                    break;
                case CharacterItemInteractionBase.eUserInputStyle.None:
                // Items with no input style, or an unlisted value, count as a Grab with no button
                // needed.
                default:
                    return eInteractStyle.Grab;
            }

            // Reached when a style's case breaks without finding the input it needs.
            return eInteractStyle.None;
        }

        public override bool IsDoing180() {
            // A pending root-motion yaw on the character counts as turning around.
            return StateDrivenCharacterBase.IsPendingRootMotionYaw;
        }

        public override bool IsAutoOperateActive(CharacterItemInteractionBase item) {
            // The player never auto-operates items.
            return false;
        }

        public override bool HasMovementInput() {
            // Returns false when no character component exists under the owner.
            if (StateDrivenCharacterBase) {
                return (StateDrivenCharacterBase.GetHistoricInput(0).HasMovementInput());
            }

            return false;
        }

        public override bool GetUserInput(eSecondaryInputStyle style) {
            // This and the following input getters pass the same history entry 0 to the matching
            // base-class DirectInput_ method and return its result.
            return DirectInput_GetUserInput(StateDrivenCharacterBase.GetHistoricInput(0), style);
        }

        public override bool GetUserInput(CharacterItemInteractionBase item, ref float distance, Vector3 sliderDirection, bool reverseInput) {
            return DirectInput_GetUserInput(StateDrivenCharacterBase.GetHistoricInput(0), item, ref distance, sliderDirection, reverseInput);
        }

        public override bool GetUserInputRotationAngle(CharacterItemInteractionBase item, ref float angle, float currentValue) {
            return DirectInput_GetUserInputRotationAngle(StateDrivenCharacterBase.GetHistoricInput(0), item, ref angle, currentValue);
        }

        public override bool GetUserInputPrimaryRotationAngle(ref float angle) {
            return DirectInput_GetUserInputPrimaryRotationAngle(StateDrivenCharacterBase.GetHistoricInput(0), ref angle);
        }

        public override bool GetUserInputSecondaryRotationAngle(ref float angle) {
            return DirectInput_GetUserInputSecondaryRotationAngle(StateDrivenCharacterBase.GetHistoricInput(0), ref angle);
        }

        public override bool GetUserInputAim2D(ref Vector2 aim) {
            return DirectInput_GetUserInputAim2D(StateDrivenCharacterBase.GetHistoricInput(0), ref aim);
        }

        public override bool GetUserInputCameraAlignedAim2D(ref Vector3 aim) {
            return DirectInput_GetUserInputCameraAlignedAim2D(StateDrivenCharacterBase.GetHistoricInput(0), ref aim);
        }

        /// <summary>
        /// Returns true when no character is found. Otherwise it returns false during SlipSlide,
        /// falling, Mantelling or a pending root-motion yaw.
        /// </summary>
        public override bool IsAbleToInteract() {
            if (StateDrivenCharacterBase) {
                if (StateDrivenCharacterBase.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.SlipSlide || StateDrivenCharacterBase.IsFalling)
                    return false;
                if (StateDrivenCharacterBase.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.Mantelling)
                    return false;

                if (StateDrivenCharacterBase.IsPendingRootMotionYaw) {
                    return false;
                }

                // The input lock applies only once the game and main player are ready, only to the
                // player-controlled asset, and only when PlayerInput is disallowed.
                if(AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsThePlayerControlledAsset(owner.assetTagID) && !AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput))
                {
                    return false;
                }
            }

            return true;
        }

        public override float GetAnimationFacingYaw() {
            // Without a character, the base class's facing yaw is used.
            if (!StateDrivenCharacterBase) {
                return base.GetAnimationFacingYaw();
            }

            return StateDrivenCharacterBase.GetAnimationFacingYaw();
        }

        void ClearIgnoreList() {
            recentIgnoredInteractions.Clear();
        }

        /// <summary>
        /// Removing before adding keeps one copy and moves it to the end. For example, [A, B] with
        /// A added becomes [B, A].
        /// </summary>
        void UpdateIgnoreList(CharacterItemInteractionBase item) {
            if (recentIgnoredInteractions.Contains(item))
                recentIgnoredInteractions.Remove(item);

            recentIgnoredInteractions.Add(item);
        }

        public override void OnInteractionEnd(CharacterItemInteractionBase itemEnding) {
            // The one-second threshold is strict. An interaction of exactly 1 second still adds
            // the item to the ignore list.
            if (currentInteractingTime > 1f) {
                ClearIgnoreList();
            }
            else
                UpdateIgnoreList(itemEnding);

            // The ignore list is updated before the base handling runs.
            base.OnInteractionEnd(itemEnding);
        }

        /// <summary>
        /// Builds a fresh list on every call from the registered active items. It skips null or
        /// destroyed items and items that DoWeIgnoreThisInteraction rejects. It calls ShowPotential
        /// on each item it accepts.
        /// </summary>
        public override List<CharacterItemInteractionBase> FindPotentialInteractions() {
            var _potentialInteractions = new List<CharacterItemInteractionBase>();
            var _registeredObjectManager = RegisteredObjectManagerSingleton<CharacterItemInteractionBase>.Instance;
            var _availableItems = _registeredObjectManager.ActiveItems;

            for (int i = 0; i < _availableItems.Count; i++) {
                var item = _availableItems[i];
                if (!item)
                    continue;
                if (DoWeIgnoreThisInteraction(item)) {
                    continue;
                }

                // While totalActiveItemWithInput is nonzero, only items that need no user input
                // are considered.
                if (item.HasNoUserInputRequirement || totalActiveItemWithInput == 0) {
                    if (item.CanClientInteract(owner, true)) {
                        item.ShowPotential(owner);
                        _potentialInteractions.Add(item);
                    }
                }
            }

            // Moves each recently ignored candidate to the end, in ignore-list order. For example,
            // candidates [A, B, C] with the ignore list [C, A] give [B, C, A].
            foreach (var recentlyIgnored in recentIgnoredInteractions) {
                if (_potentialInteractions.Contains(recentlyIgnored)) {
                    _potentialInteractions.Remove(recentlyIgnored);
                    _potentialInteractions.Add(recentlyIgnored);
                }
            }

            return _potentialInteractions;
        }

        public override void RequestCrouch(float crouch) {
            // The crouch request is dropped when there is no character.
            if (StateDrivenCharacterBase) {
                StateDrivenCharacterBase.externalTargetCrouch = crouch;
            }
        }

        public override void SetItemEnergyUseRate(float rate) {
            // Taking the maximum means several items reporting in the same frame leave the highest
            // rate. This method can only raise the value.
            StateDrivenCharacterBase.externalEnergyExpended = Mathf.Max(StateDrivenCharacterBase.externalEnergyExpended, rate);
        }

        public override void SetSpeedLimitHeavyItemInUse() {
            // Switches the speed limit on, using the character's own heavy-item limit.
            StateDrivenCharacterBase.SetSpeedLimit(true, StateDrivenCharacterBase.speedLimitWithHeavyItem);
        }

        public override Animator GetAnimator() {
            return StateDrivenCharacterBase.animator;
        }
    }
}
