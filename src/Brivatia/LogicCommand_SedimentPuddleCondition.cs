/*
 * Passes when a sediment puddle query volume reports enough of its area filled and enough frozen.
 * Both thresholds are checked together. DoneExecuting reads the volume's current result on each
 * call and caches both amounts for the debug text.
 */
using System.Text;
using Brivatia;
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_SedimentPuddleCondition : LogicCommand_Condition
	{
		[Tooltip("The Sediment Puddle Query Volume to check the condition against. (You need to create one of these in the scene)")]
		[AddButton(AddTo.NewChild)] public SedimentPuddleQueryVolume queryVolume;

		[Tooltip("How much does the area of the puddle being queried have to be filled to pass?")] [Range(0, 1)]
		public float fillThreshold = 0.5f;

		[Tooltip("How much does the area of the puddle being queried have to be frozen to pass?")] [Range(0, 1)]
		public float frozenThreshold;

		/// <summary>
		/// -1 means no result has been read yet. The debug text adds live figures only when both
		/// amounts are above -1.
		/// </summary>
		private float debug_cachedFillAmount = -1;
		private float debug_cachedFrozenAmount = -1;

		private StringBuilder statusStringBuilder = new StringBuilder(128);
		
		public override bool DoneExecuting()
		{
			// With no volume, or a result with zero contained nodes, the condition passes at once.
			if (queryVolume && queryVolume.result.containedNodes > 0)
			{
				debug_cachedFillAmount = queryVolume.result.normalisedFillAmount;
				debug_cachedFrozenAmount = queryVolume.result.normalisedFrozenAmount;

				// Subtracting the float epsilon (2^-23) makes each test act as "at least". For
				// example, a fill threshold of 0.5 passes with a fill of exactly 0.5, and a frozen
				// threshold of 0 passes with no ice.
				return (queryVolume.result.normalisedFillAmount > fillThreshold - 1.1920929e-07f &&
				        queryVolume.result.normalisedFrozenAmount > frozenThreshold  - 1.1920929e-07f);
			}

			return true;
		}

		public override string DebugTextInfo()
		{
			statusStringBuilder.Clear();
			statusStringBuilder.Append("Wait until there is more than ");
			statusStringBuilder.Append(fillThreshold * 100);
			statusStringBuilder.Append("% of the puddle area filled with sediment AND more than ");
			statusStringBuilder.Append(frozenThreshold * 100);
			statusStringBuilder.Append("% of the puddle area frozen in the query volume");
			
			if(Application.isPlaying && debug_cachedFillAmount > -1 && debug_cachedFrozenAmount > -1 && queryVolume)
			{
				statusStringBuilder.Append(" (");
				// The cached amounts are shown as percentages with up to two decimals.
				statusStringBuilder.Append((debug_cachedFillAmount * 100).ToString("#.##"));
				statusStringBuilder.Append("% filled, ");
				statusStringBuilder.Append((debug_cachedFrozenAmount * 100).ToString("#.##"));
				statusStringBuilder.Append("% frozen)");
			}

			return statusStringBuilder.ToString();
		}
	}
}
