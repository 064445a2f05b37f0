/*
 * Effect wanted exactly when its public isWanted flag is set.
 */
namespace brivatia
{
	public class EffectDefinitionSimple : EffectDefinitionBase
	{
		public bool isWanted;
		
		public override bool IsWantedActive()
		{
			return isWanted;
		}
	}
}
