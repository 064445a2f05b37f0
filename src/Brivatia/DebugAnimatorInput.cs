/*
 * Copies held keyboard keys onto bool parameters of an Animator every frame so animation states
 * can be driven by hand. Update finds the Animator, then runs UpdateKeyCode for seven
 * key/parameter pairs. UpdateKeyCode sets a parameter only after TryFindVariableType confirms the
 * Animator has it. Errors for missing parameters appear only in the first frame that reaches those
 * checks. With showDebug on, each key's changes are logged once per transition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class DebugAnimatorInput : MonoBehaviour
    {
		public bool showDebug;

		public KeyCode intendLeftKeyInput = KeyCode.LeftArrow;
		public KeyCode intendRightKeyInput = KeyCode.RightArrow;
		public KeyCode intendUpKeyInput = KeyCode.UpArrow;
		public KeyCode intendDownKeyInput = KeyCode.DownArrow;

		public KeyCode intendActionAInput = KeyCode.Space;
		public KeyCode intendActionBInput = KeyCode.Return;
		public KeyCode intendActionCInput = KeyCode.LeftShift;

		public string intendLeftBoolName = "intend_left";   // We set these as triggers, but actually just use them as bools
		public string intendRightBoolName = "intend_right";
		public string intendUpBoolName = "intend_up";
		public string intendDownBoolName = "intend_down";
		public string intendActionABoolName = "intend_action_a";
		public string intendActionBBoolName = "intend_action_b";
		public string intendActionCBoolName = "intend_action_c";

		public Animator animatorToSendInputTo;

		/// <summary>
		/// Cleared at the end of the first Update that gets past the Animator check, so
		/// missing-parameter errors are logged in that frame only.
		/// </summary>
		bool showErrors = true;

		void Update()
		{
			// Add extra checks to make sure this component is working correctly
			if (animatorToSendInputTo == null)
			{
				// Falls back to an Animator on the same GameObject; while none is found this
				// lookup and the error below repeat every frame.
				animatorToSendInputTo = GetComponent<Animator>();
			}

			if(animatorToSendInputTo == null)
			{
				Debug.LogError("No animator found for DebugAnimatorInput " + this.name);
				return;
			}

			// Update the animator accordingly...
			UpdateKeyCode(intendLeftKeyInput, intendLeftBoolName);
			UpdateKeyCode(intendRightKeyInput, intendRightBoolName);

			UpdateKeyCode(intendUpKeyInput, intendUpBoolName);
			UpdateKeyCode(intendDownKeyInput, intendDownBoolName);

			UpdateKeyCode(intendActionAInput, intendActionABoolName);
			UpdateKeyCode(intendActionBInput, intendActionBBoolName);
			UpdateKeyCode(intendActionCInput, intendActionCBoolName);
			showErrors = false;
		}

		/// <summary>
		/// Last logged state per key, 1 pressed or 0 released. A new key is seeded with -1 so its
		/// first sample always differs and gets logged.
		/// </summary>
		Dictionary<string, float> debugLastInputs = new Dictionary<string, float>();

		void UpdateKeyCode(KeyCode code, string name)
		{
			// Assigning KeyCode.None to a key field turns that pair off: the parameter is neither
			// set nor logged.
			if(code == KeyCode.None)
			{
				// Ignore it!
				return;
			}

			bool pressed = Input.GetKey(code);

            // find this variable
            AnimatorControllerParameterType type;
            // Only the parameter's existence is checked here; the returned type is not used.
            if(TryFindVariableType(name, animatorToSendInputTo, out type))
            {
                animatorToSendInputTo.SetBool(name, pressed);
            }
            else
            {
                if (showErrors)
                {
                    Debug.LogError("Animator " + animatorToSendInputTo.name + " does not have a variable called " + name);
                }
            }

            if (showDebug)
			{
				// The cache is keyed by the key's name, not the parameter name, so two pairs bound
				// to the same key share one entry.
				string cleanName = code.ToString();
				float floatVal = pressed ? 1.0f : 0.0f;

				if(debugLastInputs.ContainsKey(cleanName))
				{
					// ok to check already
				}
				else
				{
					debugLastInputs.Add(cleanName, -1.0f);
				}

				if(debugLastInputs[cleanName] != floatVal)
				{
					debugLastInputs[cleanName] = floatVal;
					Debug.Log(name + " -> " + pressed);
				}
			}
		}

		// From https://forum.unity.com/threads/finding-a-variable-in-an-animator-with-a-string.935860/
		bool TryFindVariableType(string name, Animator animator, out AnimatorControllerParameterType type)
		{
			// Linear scan; the first parameter whose name matches exactly, case-sensitively, wins.
			for (var i = 0; i < animator.parameterCount; i++)
			{
				var param = animator.GetParameter(i);

				if (param != null && param.name.Equals(name))
				{
					type = param.type;
					return true;
				}
			}

			// An out parameter must be assigned even on failure, so Bool is only a filler value
			// here.
			type = AnimatorControllerParameterType.Bool;
			return false;
		}
	}
}
