/*
 * A static slot shared by all interactibles, naming the one currently grabbed.
 */
namespace brivatia
{
	public class BaseInteraction
	{
		public static BaseInteractible currentTarget;
	}
}
