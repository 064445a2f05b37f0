/*
 * Coordinates a set of OffsetModifierControllers on one character. It gathers the controllers and
 * modifiers under searchParent and makes itself the controllers' owner. Each Update rebuilds the
 * list of movement and status tags that hold this frame, then calls every active controller, which
 * asks IsEnabled whether its tags allow it to run. Tags come from player status, item interaction,
 * path following and the character's state, and several can hold at once.
 */
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;
namespace brivatia
{
	public class OffsetModifierMasterController : MonoBehaviour
	{
		private const string tag_idle = "idle";
		private const string tag_walk = "walk";
		private const string tag_run = "run";
		private const string tag_180 = "180";
		private const string tag_crouch = "crouch";
		private const string tag_swim = "swim";
		private const string tag_fall = "fall";
		private const string tag_land = "land";
		private const string tag_ladder = "ladder";
		private const string tag_slide = "slide";
		private const string tag_sidling = "sidling";
		private const string tag_useItem = "useItem";
		private const string tag_onPath = "onPath";
		private const string tag_bespoke = "bespoke";
		private const string tag_scared = "scared";
		private const string tag_tired = "tired";
		private const string tag_mantel = "mantel";
		private const string tag_climbHang = "climbHang";
		private const string tag_hang = "hang";
		private const string tag_narrowWalkway = "narrowWalkway";
		/// <summary>
		/// This is the size of allTagsUsed: the empty string plus the twenty tag names.
		/// </summary>
		private const int TotalAnimTags = 21;

		[Header("Value to make editor UI update during game")]
		public int editorUpdateHack;

		[Header("Owner details")]
		public StateDrivenCharacterBase stateDrivenCharacterBase;
		public EntityComponentPathFollower pathFollower;

		[Header("Where we find the modifiers to control")]
		public GameObject searchParent;

		[Header("All the tags we use")]
		public List<string> allTagsUsed;

		/// <summary>
		/// This is replaced by a fresh list at the start of every Update, so tags never carry over
		/// between frames.
		/// </summary>
		private List<string> tagsActiveThisFrame = new List<string>();

		private List<OffsetModifier> _offsetModifiers;
		private List<OffsetModifierController> _modifierControllers;

		public List<OffsetModifier> offsetModifiers { get { return _offsetModifiers; } }
		public List<OffsetModifierController> modifierControllers { get { return _modifierControllers; } }
		/// <summary>
		/// Init also runs here, so the lists are filled in the editor before play.
		/// </summary>
		private void OnValidate()
		{
			if (!UnityUtils.CanValidateObjectNow(this.gameObject))
				return;

			this.Init();

			// Any mismatch in count rebuilds the whole list in a fixed order and discards edits; a
			// list that already holds 21 entries is left alone even if the entries differ.
			if (allTagsUsed.Count != TotalAnimTags)
			{
				allTagsUsed.Clear();
				allTagsUsed.Add("");
				allTagsUsed.Add(tag_idle);
				allTagsUsed.Add(tag_walk);
				allTagsUsed.Add(tag_run);
				allTagsUsed.Add(tag_180);
				allTagsUsed.Add(tag_crouch);
				allTagsUsed.Add(tag_fall);
				allTagsUsed.Add(tag_land);
				allTagsUsed.Add(tag_ladder);
				allTagsUsed.Add(tag_swim);
				allTagsUsed.Add(tag_slide);
				allTagsUsed.Add(tag_sidling);
				allTagsUsed.Add(tag_useItem);
				allTagsUsed.Add(tag_onPath);
				allTagsUsed.Add(tag_bespoke);
				allTagsUsed.Add(tag_scared);
				allTagsUsed.Add(tag_tired);
				allTagsUsed.Add(tag_mantel);
				allTagsUsed.Add(tag_climbHang);
				allTagsUsed.Add(tag_hang);
				allTagsUsed.Add(tag_narrowWalkway);
			}
		}

		private void Start()
		{
			this.Init();
		}
		/// <summary>
		/// The search runs only while either list is missing or empty, so a parent with no
		/// controllers is searched again on each call.
		/// </summary>
		private void Init()
		{
			if ((_modifierControllers == null) || (_modifierControllers.Count == 0)
				|| (_offsetModifiers == null) || (_offsetModifiers.Count == 0))
			{
				this.FindItems();
			}
		}

		public void FindItems()
		{
			if (this.searchParent == null)
				this.searchParent = this.gameObject;

			this._modifierControllers = new List<OffsetModifierController>();
			// Inactive children are included, so controllers on disabled objects are found and
			// owned too.
			this._modifierControllers.AddRange(this.searchParent.GetComponentsInChildren<OffsetModifierController>(true));
			foreach (OffsetModifierController modifierController in _modifierControllers)
			{
				modifierController.owner = this;
			}

			this._offsetModifiers = new List<OffsetModifier>();
			this._offsetModifiers.AddRange(this.searchParent.GetComponentsInChildren<OffsetModifier>(true));
		}

		private void UpdateLiveTags()
		{
			this.tagsActiveThisFrame = new List<string>();
			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				// The scared and tired tags come from game status and are checked only once the
				// game and main player are ready.
				if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.emotionScared > 0.0f)
					this.tagsActiveThisFrame.Add(tag_scared);
				if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.exhaustionLevel > 0.0f)
					this.tagsActiveThisFrame.Add(tag_tired);
			}
			// The useItem tag needs both the character and its interaction controller to be
			// assigned.
			if (this.stateDrivenCharacterBase 
				&& this.stateDrivenCharacterBase.interactionController
				&& this.stateDrivenCharacterBase.interactionController.IsItemInteractionInProgress)
				this.tagsActiveThisFrame.Add(tag_useItem);
			if (this.pathFollower && this.pathFollower.IsFollowingPathOrZoneCentre)
				this.tagsActiveThisFrame.Add(tag_onPath);

			if (this.stateDrivenCharacterBase)
			{
				if (this.stateDrivenCharacterBase.IsFalling)
					this.tagsActiveThisFrame.Add(tag_fall);
				if (this.stateDrivenCharacterBase.InLandingRecoveryAfterFall)
					this.tagsActiveThisFrame.Add(tag_land);

				if (this.stateDrivenCharacterBase.IsPendingRootMotionYaw)
					this.tagsActiveThisFrame.Add(tag_180);
				if (this.stateDrivenCharacterBase.IsCrouchingOrCrawling)
					this.tagsActiveThisFrame.Add(tag_crouch);
				if (this.stateDrivenCharacterBase.OnNarrowWalkway)
					this.tagsActiveThisFrame.Add(tag_narrowWalkway);

				// The high-level action adds at most one tag; on foot it adds walk, run, or idle
				// for any other speed mode. These combine with the flags above, so a crouching
				// walk yields both crouch and walk.
				StateDrivenCharacterBase.eHighLevelAction currentHighLevelAction = this.stateDrivenCharacterBase.CurrentHighLevelAction;
				switch (currentHighLevelAction)
				{
					case StateDrivenCharacterBase.eHighLevelAction.Swimming:
						this.tagsActiveThisFrame.Add(tag_swim);
						break;
					case StateDrivenCharacterBase.eHighLevelAction.ClimbingLadder:
						this.tagsActiveThisFrame.Add(tag_ladder);
						break;
					case StateDrivenCharacterBase.eHighLevelAction.Sidling:
						this.tagsActiveThisFrame.Add(tag_sidling);
						break;
					case StateDrivenCharacterBase.eHighLevelAction.SlipSlide:
						this.tagsActiveThisFrame.Add(tag_slide);
						break;
					case StateDrivenCharacterBase.eHighLevelAction.Mantelling:
						this.tagsActiveThisFrame.Add(tag_mantel);
						break;
					case StateDrivenCharacterBase.eHighLevelAction.ClimbHang:
						this.tagsActiveThisFrame.Add(tag_climbHang);
						break;
					case StateDrivenCharacterBase.eHighLevelAction.Hanging:
						this.tagsActiveThisFrame.Add(tag_hang);
						break;
					case StateDrivenCharacterBase.eHighLevelAction.OnFoot:
						{
							StateDrivenCharacterBase.eSpeedIntend speedIntent = this.stateDrivenCharacterBase.speedMode;
							switch (speedIntent)
							{
								case StateDrivenCharacterBase.eSpeedIntend.eWalk:
									this.tagsActiveThisFrame.Add(tag_walk);
									break;
								case StateDrivenCharacterBase.eSpeedIntend.eRun:
									this.tagsActiveThisFrame.Add(tag_run);
									break;
								default:
									this.tagsActiveThisFrame.Add(tag_idle);
									break;
							}
						}
						break;
				}
			}
		}

		private void Update()
		{
			this.editorUpdateHack++;

			float elapsed = Time.deltaTime;
			this.UpdateLiveTags();

			// Controllers whose own object is inactive are skipped, so their value and their
			// modifier's weight stay as last set.
			int count = this._modifierControllers.Count;
			for (int i = 0; i < count; i++)
			{
				OffsetModifierController modifierController = this._modifierControllers[i];
				if (modifierController && modifierController.gameObject.activeSelf)
				{
					modifierController.OnUpdate(this,elapsed);
				}
			}
		}

		/// <summary>
		/// This is a linear search over this frame's tags.
		/// </summary>
		public bool IsTagActive(string tag)
		{
			return this.tagsActiveThisFrame.Contains(tag);
		}
		private bool IsAnyTagActive(List<string> tags)
		{
			int count = tags.Count;
			for (int i=0; i<count; i++)
			{
				if (this.tagsActiveThisFrame.Contains(tags[i]))
					return true;
			}
			return false;
		}
		/// <summary>
		/// An empty enable list sets no requirement and an empty disable list blocks nothing, and a
		/// disable match wins. With enable tags [walk, run], disable tags [crouch] and active tags
		/// crouch and walk, the result is false.
		/// </summary>
		public bool IsEnabled(List<string> enableTags, List<string> disableTags)
		{
			if ((enableTags.Count > 0) && !this.IsAnyTagActive(enableTags))
				return false;
			if ((disableTags.Count > 0) && (this.IsAnyTagActive(disableTags)))
				return false;

			return true;
		}
	}
}
