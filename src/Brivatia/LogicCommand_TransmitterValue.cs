/*
 * Waits until values reported by one or more scene transmitters fall inside, or outside, the range
 * from range.x to range.y. On the first call each entry is resolved to a
 * SceneCommunicatorTransmitter and this command is added as its listener; transmitters then call
 * OnReceive, which records for the matching slot whether the latest value passes the range test.
 * DoneExecuting only reads those flags, combining them by every or any, and removes the listeners
 * once the condition holds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
public class LogicCommand_TransmitterValue : LogicCommand_Condition
{
	public enum GroupMode { EveryTarget, AnyTarget };
	public UnityEngine.Object[] transmitters;
	[ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)]
	public GroupMode groupTarget;
	public enum TriggerMode { Enters, Exits };
	public TriggerMode triggerMode = TriggerMode.Enters;
	[MinMax(0f, 1f)]
	public Vector2 range = new Vector2(0, 0);

	SceneCommunicatorTransmitter[] _transmitters;
	/// <summary>
	/// Parallel to _transmitters: resolved[i] is the result for the last value from transmitter i,
	/// and stays false until one arrives.
	/// </summary>
	bool[] resolved;

	public override bool DoneExecuting()
	{
		int length = transmitters.Length;
		if (_transmitters == null)
		{
			_transmitters = new SceneCommunicatorTransmitter[length];
			resolved = new bool[length];
			for (int i = 0; i < length; i++)
			{
				_transmitters[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<SceneCommunicatorTransmitter>(transmitters[i]);
				if (_transmitters[i])
					_transmitters[i].AddListener(this);
			}
		}

		bool every = Resolved();

		if (every)
		{
			for (int i = 0; i < length; i++)
			{
				if (_transmitters[i])
					_transmitters[i].RemoveListener(this);
			}
		}

		return every;
	}
	/// <summary>
	/// A transmitter listed in several slots updates each of them; one that matches no slot changes
	/// nothing.
	/// </summary>
	public void OnReceive(SceneCommunicatorTransmitter transmitter, float data)
	{
		int length = _transmitters.Length;
		for (int i = 0; i < length; i++)
		{
			if (transmitter == _transmitters[i])
			{
				resolved[i] = RangeCompare(data);
			}
		}
	}
	/// <summary>
	/// A slot whose transmitter never resolved keeps false, so EveryTarget keeps waiting on it
	/// while AnyTarget can still finish from the others.
	/// </summary>
	bool Resolved()
	{
		int length = _transmitters.Length;
		switch (groupTarget)
		{
			case GroupMode.EveryTarget:
				for (int i = 0; i < length; i++)
				{
					if (!resolved[i])
					{
						return false;
					}
				}
				return true;
			case GroupMode.AnyTarget:
				for (int i = 0; i < length; i++)
				{
					if (resolved[i])
					{
						return true;
					}
				}
				return false;
		}
		return false;
	}
	private bool RangeCompare(float value)
	{
		switch (triggerMode)
		{
			case TriggerMode.Enters:
				// Bounds are inclusive when entering: with range (0.2, 0.8), 0.8 passes Enters and
				// 0.81 passes Exits.
				return value >= range.x && value <= range.y;
			case TriggerMode.Exits:
				return value < range.x || value > range.y;
		}
		return false;
	}

	public override string DebugTextInfo()
	{
		string s = "Wait for ";
		s += ListObjectNames(transmitters, groupTarget == GroupMode.AnyTarget ? " or " : " and ");

		switch (triggerMode)
		{
			case TriggerMode.Enters:
				if (range.x == range.y)
					s += " to reach a value of " + range.x;
				else
					s += " to have a value between " + range.x + " and " + range.y;
				break;
			case TriggerMode.Exits:
				if (range.x == range.y)
					s += " to have a different value than " + range.x;
				else
					s += " to have a value outside [" + range.x + ", " + range.y + "]";
				break;
		}
		return s;
	}
}
}
