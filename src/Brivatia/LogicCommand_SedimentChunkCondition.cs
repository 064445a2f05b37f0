/*
 * Compares the share of sediment nodes that still hold fill against meltThreshold. The share comes
 * from an asynchronous query on a SedimentChunkQueryVolume. DoneExecuting caches the latest share,
 * and DebugTextInfo reads that cached value to show live progress while playing.
 */
using System.Text;
using Brivatia;
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_SedimentChunkCondition : LogicCommand_Condition
	{
		public enum eThresholdType
		{
			Melted,
			Regrown,
		}

		[Tooltip("The Sediment Chunk Query Volume to check the condition against. (You need to create one of these in the scene)")]
		[AddButton(AddTo.NewChild)] public SedimentChunkQueryVolume queryVolume;

		[Tooltip("The proportion of sediment blobs in the chunk that have to be totally melted for this condition to pass")] [Range(0, 1)]
		public float meltThreshold = 0.5f;

		public eThresholdType thresholdType;

		/// <summary>
		/// -1 means no result has arrived yet. DebugTextInfo shows the live percentage only once
		/// this is above -1.
		/// </summary>
		private float debug_cachedFillRemaining = -1;

		/// <summary>
		/// Cleared and reused by each DebugTextInfo call, so the text is built without a new
		/// builder each time.
		/// </summary>
		private StringBuilder statusStringBuilder = new StringBuilder(128);
		
		public override bool DoneExecuting()
		{
			SedimentChunk.QueryResult result;
			
			// The result is asynchronous. While no result is ready the condition waits; with no
			// volume assigned it passes at once.
			if (queryVolume && queryVolume.TryGetAsyncQueryResult(out result))
			{
				debug_cachedFillRemaining = result.nodesWithAnyFillProportion;

				switch (thresholdType)
				{
					case eThresholdType.Melted:
						// For example, with meltThreshold 0.5, a result of 0.4 passes Melted.
						// Regrown needs at least 0.5.
						return result.nodesWithAnyFillProportion <= meltThreshold;

					case eThresholdType.Regrown:
						return result.nodesWithAnyFillProportion >= meltThreshold;
				}
			}
			else if (queryVolume)
			{
				return false;
			}
			// Also reached when a result arrived but thresholdType matches neither case.
			return true;
		}

		public override string DebugTextInfo()
		{
			statusStringBuilder.Clear();

			switch (thresholdType)
			{
				case eThresholdType.Melted:
					statusStringBuilder.Append("Wait until there is less than ");
					break;

				case eThresholdType.Regrown:
					statusStringBuilder.Append("Wait until there is more than ");
					break;
			}

			// The threshold is printed as a percentage, so 0.5 appears as 50.
			statusStringBuilder.Append(meltThreshold * 100);
			statusStringBuilder.Append("% of the starting amount of sediment in the query volume.");
			
			if(Application.isPlaying && debug_cachedFillRemaining > -1 && queryVolume)
			{
				statusStringBuilder.Append(" (");
				// The ".##" format keeps up to two decimals and drops a leading zero, so a share
				// of 0.004 prints as ".4".
				statusStringBuilder.Append((debug_cachedFillRemaining * 100).ToString(".##"));
				statusStringBuilder.Append("% remaining)");
			}

			return statusStringBuilder.ToString();
		}
	}
}
