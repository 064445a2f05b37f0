/*
 * Drives a value from initialValue toward targetValue and pushes it, once per call, to every
 * SceneCommunicator registered under id and to each receiver resolved from the receivers list.
 * currentValue holds the progress between calls: NaN means no run is in progress, so the first
 * call seeds it from initialValue and the finishing call sets it back to NaN. The receiver list is
 * resolved on first use and cached for both DoneExecuting and EndState, and EndState sends
 * targetValue to the cached receivers whatever the progress.
 */
using UnityEngine;

namespace brivatia
{
public class LogicCommand_TransmitValue : LogicCommand_Action
{
    public float targetValue = 1f;
    public string id;
    [ConditionalHide("timeToReach", ConditionalHideAttribute.Comparer.GreaterThan, 0)]
    public float initialValue = 0f; // If time to reach > 0, this will be the initial value, if not used it will not be used
    public float timeToReach = 0f; // If there is no time value, targetValue is sent
    public UnityEngine.Object[] receivers;

	SceneCommunicatorReceiver[] _receivers;
    float currentValue = float.NaN;

    public override bool DoneExecuting()
    {
        // Calculate current value
        if (float.IsNaN(currentValue))
            currentValue = initialValue;
        // MoveTowards steps by deltaTime / timeToReach per call, that is 1 / timeToReach value
        // units per second, so the run lasts timeToReach seconds only when the gap is 1: from 0 to
        // 10 with timeToReach 2 it takes 20 seconds. With timeToReach 0 and a positive deltaTime
        // the step is infinite and the target is reached on the first call.
        currentValue = Mathf.MoveTowards(currentValue, targetValue, (Time.deltaTime / timeToReach));

		// Transmit the value to the receivers
		if (!string.IsNullOrEmpty(id))
			TransmitID();

		int length = receivers.Length;
		// Resolved once and kept; entries that fail to resolve stay null for the life of the
		// command.
		if (_receivers == null)
        {
			_receivers = new SceneCommunicatorReceiver[length];
            for (int i = 0; i < length; ++i)
            {
                _receivers[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<SceneCommunicatorReceiver>(receivers[i]);
            }
		}
        
		int nullEntries = 0;
		for (int i = 0; i < length; i++)
		{
			if (_receivers[i] == null)
			{
				nullEntries++;
				continue;
			}
			_receivers[i].OnReceive(currentValue);
		}
		// The count is reported on each call, so a null entry during a transition of many frames
		// posts one error per frame.
		if (nullEntries > 0)
		{
			LinearGameplayLogic.PostErrorInEditorOnly(string.Format("LogicCommand_TransmitValue [{0}] has x{1} null entries", this.name, nullEntries));
		}


		// Command is done when all the receivers have received the target value
		if (currentValue == targetValue)
        {
            // Clearing to NaN lets the next run start again from initialValue instead of from the
            // value just reached.
            currentValue = float.NaN;
            return true;
        }


		return false;
    }

	/// <summary>
	/// Sends the final value straight away; it fills the cache the same way when DoneExecuting
	/// never ran, and skips null entries without reporting them.
	/// </summary>
	public override void EndState()
	{
		int length = receivers.Length;
		if (_receivers == null)
		{
			_receivers = new SceneCommunicatorReceiver[length];
			for (int i = 0; i < length; ++i)
			{
				_receivers[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<SceneCommunicatorReceiver>(receivers[i]);
			}
		}

		for (int i = 0; i < length; i++)
		{
			if (_receivers[i] != null)
				_receivers[i].OnReceive(targetValue);
		}
	}

	private void TransmitID()
    {
		// Find all the receivers with the ID
		var foundReceivers = SceneCommunicatorManager.Find(id);

        // Set their values
        foreach (SceneCommunicator receiver in foundReceivers)
        {
            // Excludes this command itself from the set the manager returns for id.
            if (receiver != this)
				receiver.OnReceive(currentValue);
        }
    }

    /// <summary>
    /// Builds a readable sentence naming the id, the listed receivers, the start value when a
    /// duration is set, the target and the duration.
    /// </summary>
    public override string DebugTextInfo()
    {
        string s = "Set ";

        if (!string.IsNullOrEmpty(id))
        {
            s += " all receivers with ID [<color=yellow>" + id + "</color>]";
            if (receivers.Length > 0)
                s += " as well as ";
        }

        if (receivers != null && receivers.Length > 0)
        {
            s += ListObjectNames(receivers, " and ");
        }

        if (timeToReach > 0)
        {
            s += " from " + initialValue;
        }
        s += " to " + targetValue;

        if (timeToReach > 0)
        {
            s += " in " + timeToReach + " seconds";
        }

        return s;
    }
}
}
