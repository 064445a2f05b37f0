/*
 * Each frame shows or hides its visuals to match the communications debug setting. Once the game
 * and main player are ready, it copies the player's communication manager debug text into the text
 * field.
 */
using TMPro;
using UnityEngine;

namespace brivatia
{
	public class CommunicationDebugUI : MonoBehaviour
	{
		public GameObject visuals;
		public TextMeshProUGUI ui;

		private void Update()
		{
			visuals.EnsureActive( HelperEditorSettings.DebugShowCommunications );

			if (!HelperEditorSettings.DebugShowCommunications)
			{
				return;
			}

			if (!ui)
			{
				return;
			}

			string newText = "";

			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				EntityComponentChargePower power = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentChargePower>();
				if (power)
				{
					CommunicationSequenceManager communicationManager = power.CommunicationSequenceManager;

					if (communicationManager)
					{
						// If any link in the chain is missing, the previous text stays.
						newText = communicationManager.GetUserInputDebugTextLines();
						ui.text = string.Format( "{0}", newText );
					}
				}
			}
		}
	}
}
