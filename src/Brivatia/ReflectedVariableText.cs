/*
 * Shows the reflected float in a UI Text each update, with the tagged variableName as {0}.
 */
using UnityEngine.UI;
namespace brivatia
{


	public class ReflectedVariableText : ReflectedVariable
	{
		public string format = "{0} == {1}";
		
		public Text uiText;

		protected override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			if(uiText)
			{
				uiText.text = string.Format(format, variableName, GetAsFloat());
			}
		}
	}
}
