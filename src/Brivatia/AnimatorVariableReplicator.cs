/*
 * Copies animator parameter values every frame from the current player entity's Animator onto the
 * Animator on this object. In OnlyCopyVariablesNamedBelow mode the names come from the bools,
 * floats and integers lists. In the two copy-all modes, one animator's parameter list drives the
 * copy, and DoSanityCheck first prunes any names the other animator cannot accept. Start arms that
 * check, and Update runs it while doSanityCheck stays set. Both methods look up the two animators
 * again on each call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class AnimatorVariableReplicator : MonoBehaviour
	{
		public enum eMode
		{
			OnlyCopyVariablesNamedBelow,
			CopyAllThatExistInSourceAnimator,
			CopyAllThatExistInTargetAnimator
		}

		public eMode mode;
		public bool showMissingVariableWarnings;

		[Header("Optionally add variables you don't want to replicate here")]
		public List<string> excludeNamedVariables;

		[Header("When using OnlyCopyVariablesNamedBelow fill variables here")]
		public List<VariableInfo> bools;
		public List<VariableInfo> floats;
		public List<VariableInfo> integers;

		/// <summary>
		/// Set in Start and cleared only inside DoSanityCheck, once both animators are found in a
		/// copy-all mode. In OnlyCopyVariablesNamedBelow mode it stays set, so Update keeps calling
		/// the check, which returns early.
		/// </summary>
		private bool doSanityCheck;

		[System.Serializable]
		public class VariableInfo
		{
			public string VariableName;
		}

		void Start()
		{
			doSanityCheck = true;
		}

		/// <summary>
		/// Runs once both animators exist; until then it returns early and retries next frame. In
		/// the copy-all modes it adds to excludeNamedVariables every name the other animator lacks or holds
		/// with a different type, so Update never sets a missing or mistyped parameter.
		/// </summary>
		void DoSanityCheck()
		{
			var player = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity;
			if (!player)
				return;

			var targetAnimator = GetComponent<Animator>();
			var sourceAnimator = player.GetComponent<Animator>();
			if (!targetAnimator || !sourceAnimator)
				return;
			if (mode == eMode.OnlyCopyVariablesNamedBelow)
				return;

			doSanityCheck = false;

			// exclude variables that the other animator lacks or holds with another type
			var testAnimator = mode == eMode.CopyAllThatExistInTargetAnimator ? targetAnimator : sourceAnimator;
			var otherAnimator = mode == eMode.CopyAllThatExistInTargetAnimator ? sourceAnimator : targetAnimator;
			foreach (var param in testAnimator.parameters)
			{
				if (excludeNamedVariables.Contains(param.name))
					continue;

				if (!SomervilleUtils.TryFindVariableType(param.name, otherAnimator, out var targetVariableType) || targetVariableType != param.type)
                {
					if (showMissingVariableWarnings)
						DebugManager.PostError($"AnimatorVariableReplicator: {this.name} {param.name} not found.", true);

					// The list keeps growing for the life of this component. A name flagged once
					// is skipped by Update from then on.
					excludeNamedVariables.Add(param.name);
					continue;
				}
			}
		}

		void Update()
		{
			if (!AppManagerSomerville.IsGameReady)
				return;

			var player = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity;
			if (!player)
				return;

			if (doSanityCheck)
				DoSanityCheck();

			var targetAnimator = GetComponent<Animator>();
			var sourceAnimator = player.GetComponent<Animator>();
			if (!targetAnimator || !sourceAnimator)
				return;

			// Named mode addresses parameters by string. The names are not checked against either
			// animator's types or against excludeNamedVariables.
			if (mode == eMode.OnlyCopyVariablesNamedBelow)
			{
				if (bools != null)
				{
					foreach (var bvar in bools)
						targetAnimator.SetBool(bvar.VariableName, sourceAnimator.GetBool(bvar.VariableName));
				}

				if (floats != null)
				{
					foreach (var fvar in floats)
						targetAnimator.SetFloat(fvar.VariableName, sourceAnimator.GetFloat(fvar.VariableName));
				}

				if (integers != null)
				{
					foreach (var ivar in integers)
						targetAnimator.SetInteger(ivar.VariableName, sourceAnimator.GetInteger(ivar.VariableName));
				}
			}
			else
			{
				var testAnimator = mode == eMode.CopyAllThatExistInTargetAnimator ? targetAnimator : sourceAnimator;
				// Uses the same test-animator choice as DoSanityCheck, so the exclusions built
				// there line up with the names walked here.
				foreach (var param in testAnimator.parameters)
				{
					if (excludeNamedVariables.Contains(param.name))
						continue;

					// Only Float, Bool and Int parameters are copied, addressed by name hash.
					// Trigger parameters match no case and are left untouched.
					switch (param.type)
					{
						case AnimatorControllerParameterType.Float:
							targetAnimator.SetFloat(param.nameHash, sourceAnimator.GetFloat(param.nameHash));
							continue;

						case AnimatorControllerParameterType.Bool:
							targetAnimator.SetBool(param.nameHash, sourceAnimator.GetBool(param.nameHash));
							continue;

						case AnimatorControllerParameterType.Int:
							targetAnimator.SetInteger(param.nameHash, sourceAnimator.GetInteger(param.nameHash));
							continue;
					}
				}
			}
		}
	}
}
