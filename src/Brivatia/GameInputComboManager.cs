/*
 * Owns a list of combos, starts and updates them together, and answers queries by combo type.
 * OnStart reports every combo whose comboInputType is shared with another. TestInput returns the
 * state of the first combo with a matching type, so later duplicates are never read, and returns
 * false when none match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class GameInputComboManager : MonoBehaviour
	{  
		public List<GameInputCombo> validCombos;

        public void OnStart()
        {
            // Holds each type seen so far; a second sighting puts the type in yetMoreDupes.
            List<InputControllerSomerville.eControlType> checkForDupes = new List<InputControllerSomerville.eControlType>();
            List<InputControllerSomerville.eControlType> yetMoreDupes = new List<InputControllerSomerville.eControlType>();
            foreach (var combo in validCombos)
            {
                if (checkForDupes.Contains(combo.comboInputType))
                    yetMoreDupes.Add(combo.comboInputType);
                checkForDupes.Add(combo.comboInputType);
                combo.OnStart();
            }
            // A second pass so every combo with a duplicated type is reported, including the first
            // one found.
            foreach (var combo in validCombos)
            {
                if (yetMoreDupes.Contains(combo.comboInputType))
                {
                    DebugManager.PostError($"ComboInput {combo.name} is using a duplicate input define {combo.comboInputType}", false);
                }
            }
        }

        public void OnUpdate(float elapsed)
        {
            foreach (var combo in validCombos)
            {
                combo.OnUpdate(elapsed);
            }
        }

        public bool TestInput(InputControllerSomerville.eControlType comboType, bool clearInput=false)
        {
            foreach (var combo in validCombos)
            {
                if (combo.comboInputType == comboType)
                {
                    return combo.IsActivated(clearInput);
                }
            }
            return false;
        }
    }
}
