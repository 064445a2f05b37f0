/*
 * Keeps a ring buffer of up to five timestamped target positions and derives motion from them.
 * AddData skips repeated positions, drops the oldest entry when full, and clears the buffer after
 * a gap longer than the delay. The last two entries give a velocity, and the whole buffer gives an
 * average path speed.
 */
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Store a buffer of the previous target positions
	/// </summary>
	internal class TargetHistory
	{
		struct TargetHistoryInfo
		{
			public Vector3 position;
			public float time;
		}

		const int TargetHistorySize = 5;

		TargetHistoryInfo[] targetHistoryBuffer;
		int targetHistoryStartIndex;
		int targetHistoryCount;
		const float resetHistoryOnDelay = 0.3f;	// Will reset the history if we don't get an update for this many seconds

		public TargetHistory()
		{
			targetHistoryBuffer = new TargetHistoryInfo[TargetHistorySize];
			for(int i = 0; i < TargetHistorySize; i++) targetHistoryBuffer[i] = new TargetHistoryInfo();
		}
		
		/// <summary>
		/// Logical index 0 is the oldest stored entry.
		/// </summary>
		int GetIndex(int index)
		{
			return (targetHistoryStartIndex + index) % TargetHistorySize;
		}
		
		/// <summary>
		/// With start 3 and count 5, age 0 maps to slot 2 and age 1 to slot 1; adding
		/// TargetHistorySize keeps the value non-negative.
		/// </summary>
		int LastIndex(int age = 0)
		{
			return (targetHistoryStartIndex + targetHistoryCount - 1 - age + TargetHistorySize) % TargetHistorySize;
		}
		
		void DoReset()
		{
			targetHistoryStartIndex = 0;
			targetHistoryCount = 0;
		}

		public void AddData(Vector3 position, float time)
		{
			bool duplicated = false;
			if(targetHistoryCount > 0 && position == targetHistoryBuffer[LastIndex()].position)
			{
				duplicated = true;
			}

			// The gap check runs before the duplicate return, so a late repeat clears the history
			// without storing anything.
			if(targetHistoryCount > 0 && time - targetHistoryBuffer[LastIndex()].time > resetHistoryOnDelay)
			{
				DoReset();
			}
			
			if(duplicated) return;		 // There is no point storing data when we don't get any new information

			// When full, the oldest entry is dropped to make room for the new one.
			if(targetHistoryCount == TargetHistorySize)
			{
				targetHistoryStartIndex = (targetHistoryStartIndex + 1) % TargetHistorySize;
				targetHistoryCount--;
			}
			int newindex = GetIndex(targetHistoryCount);

			targetHistoryBuffer[newindex].position = position;
			targetHistoryBuffer[newindex].time = time;
			targetHistoryCount++;
		}

		// Get the velocity over the past couple of data updates
		public bool GetLastTargetVelocity(out Vector3 velocity)
		{
			// Needs at least two entries; equal or backward timestamps give zero and false.
			if (targetHistoryCount - 2 >= 0)
			{
				int index = LastIndex();
				int indexB = LastIndex(1);
				var posDiff = targetHistoryBuffer[index].position - targetHistoryBuffer[indexB].position;
				float timeDiff = targetHistoryBuffer[index].time - targetHistoryBuffer[indexB].time;
				if (timeDiff > 0.0f)
				{
					velocity = posDiff / timeDiff;
					return true;
				}
			}
			velocity = Vector3.zero;
			return false;
		}

		// Get the velocity over the whole buffer
		public bool GetAverageSpeed(out float speed)
		{
			// Sums the path length between consecutive entries and divides it by the time from the
			// oldest entry to the newest.
			if(targetHistoryCount >= 2)
			{
				float distance = 0;
				Vector3 lastPos = Vector3.zero;
				for(int i = 0; i < targetHistoryCount; i++)
				{
					var indx = GetIndex(i);
					var pos = targetHistoryBuffer[indx].position;
					if(i > 0)
					{
						distance += (pos - lastPos).magnitude;
					}
					lastPos = pos;
				}
				float timeDiff = targetHistoryBuffer[GetIndex(targetHistoryCount - 1)].time - targetHistoryBuffer[GetIndex(0)].time;
				if(timeDiff > 0.0f)
				{
					speed = distance / timeDiff;
					return true;
				}
			}
			speed = 0;
			return false;
		}
	}
}
