/*
 * Cycles which one of a set of objects is active. Start shows only the item at index. Each new
 * press of toggleButton while the player is inside the zone advances to the next item, wrapping to
 * the first.
 */
using ExtendedMonoBehaviourSearchAttribute;
using UnityEngine;

[AScriptShouldLiveHere( "JohnW" )]
public class ToggleBetweenPrototypesZone : MonoBehaviour
{
	[SerializeField]
	InputControllerSomerville.eControlType toggleButton = InputControllerSomerville.eControlType.ContextActionB;
	[HideInInspector] public GameObject[] items;
	[HideInInspector] public int index;
	ZoneBase zone;

	GameObject activeItem;
	float previousInput = 0;

	void Start()
	{
		// An empty or missing list returns before zone is set, so Update's zone check then keeps
		// toggling off.
		if (items == null || items.Length == 0) { return; }
		if (index > items.Length - 1) { index = items.Length - 1; }
		zone = GetComponent<ZoneBase>();
		activeItem = items[index];

		foreach (var item in items)
		{
			item.SetActive(false);
		}

		activeItem.SetActive(true);
		print(index + ", " + activeItem.name);
	}

	void Update()
	{
		if (AppManagerSomerville.IsGameAndMainPlayerReady
			&& zone 
			&& zone.IsInside(GetJohnPos()))
		{
			float inputValue = 0f;
			AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
				toggleButton, out inputValue,
				InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);

			if (inputValue > 0f && inputValue != previousInput)
			{
				// Wraps around: with 3 items, index 2 goes to 0.
				if (index >= items.Length - 1)
				{
					index = 0;
				}
				else
				{
					index++;
				}

				foreach (var item in items)
				{
					item.SetActive(false);
				}

				activeItem = items[index];
				activeItem.SetActive(true);
			}

			previousInput = inputValue;
		}
	}

	private Vector3 GetJohnPos()
	{
		return AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position;
	}
}
