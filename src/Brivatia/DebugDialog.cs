#pragma warning disable 0414
#pragma warning disable 0219
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning restore

namespace brivatia
{
	/// <summary>
	/// This represents a panel of information attached to a character
	/// </summary>
	public class DebugDialog : MonoBehaviour
	{
		public GameObject visualParent;
		public GameObject toggleParent;
		public Toggle toggleButton;
		public Text textUI;

		/// <summary>
		/// Spawn this! This code doesn't create the root gameobject for this entity
		/// </summary>
		public static DebugDialog Spawn(DebugDialog prefab)
		{
			DebugDialog instance = null;
			
			if (DebugManager.singleton)
			{
				instance = Instantiate(prefab);
				instance.gameObject.transform.SetParent(DebugManager.singleton.DebugMessagesParent, true);
			}
			return instance;
		}

		/// <summary>
		/// Hides Object.Destroy for this type; throws if instance is null.
		/// </summary>
		public static void Destroy(DebugDialog instance)
		{
			Destroy(instance.gameObject);
		}

		/// <summary>
		/// The global entity-debug flag shows the whole panel, and the toggle controls the details
		/// while the panel is shown.
		/// </summary>
		void Update()
		{
			// find out if the user wants to see this
			bool r = HelperEditorSettings.DebugShowEntityDebug;
			bool visible = r;
			if (visualParent.activeSelf != visible)
			{
				visualParent.SetActive(visible);
			}
			
			if(r)
			{
				bool tr = toggleButton.isOn;
				bool tvisible = tr;
				if(toggleParent.activeSelf != tvisible)
				{
					toggleParent.SetActive(tvisible);
				}
			}
		}

		/// <summary>
		/// Converts to screen pixels, so the dialog must sit on a screen-space canvas; without a
		/// main camera it keeps its position.
		/// </summary>
		public void SetWorldPosition(Vector3 world)
		{
			if (AppManager.MainCamera)
			{
				transform.position = AppManager.MainCamera.WorldToScreenPoint(world);
			}
		}

		public void SetText(string text)
		{
			textUI.text = text;
		}
	}
}
