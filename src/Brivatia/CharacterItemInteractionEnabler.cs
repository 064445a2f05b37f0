using UnityEngine;

namespace brivatia
{
	public class CharacterItemInteractionEnabler : CharacterItemInteractionBase
	{
		[SerializeField] GameObject[] toToggle;
		[Header("Enabler")]
		[SerializeField] bool shortClickOnly = true;
		const float shortClickTime = 0.5f;
		bool inUse;
		float lastInput;
		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);
			if(inUse == true)
			{
				// Lost
				if(IsInUse == false)
				{
					inUse = false;
					// With shortClickOnly, toggles only if the client let go within half a second of
					// starting; longer holds toggle nothing.
					if(shortClickOnly == false || Time.time - lastInput <= shortClickTime)
					{
						foreach(var item in toToggle)
						{
							item.SetActive(!item.activeSelf);
						}				
					}
				}
			}
			else
			{
				if(IsInUse == true)
				{
					inUse = true;
					// Start time of this use.
					lastInput = Time.time;
				}
			}
		}
	}
}
