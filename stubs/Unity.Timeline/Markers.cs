// Stands in for the Timeline package (UnityEngine.Timeline.IMarker, Marker, SignalAsset, SignalEmitter,
// SignalReceiver): markers keep their time; a signal receiver keeps its reactions and, when notified by a signal
// emitter, invokes the reaction of the emitter's signal asset.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public interface IMarker
    {
        double time { get; }
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        internal double m_Time;

        double IMarker.time { get { return m_Time; } }
    }

    public class SignalAsset : ScriptableObject
    {
    }

    public class SignalEmitter : Marker, INotification
    {
        internal SignalAsset m_Asset;

        public SignalAsset asset { get { return m_Asset; } }

        public PropertyName id
        {
            get { return new PropertyName(m_Asset == null ? null : m_Asset.name); }
        }
    }

    public class SignalReceiver : MonoBehaviour, INotificationReceiver
    {
        readonly List<SignalAsset> m_Signals = new List<SignalAsset>();
        readonly List<UnityEvent> m_Events = new List<UnityEvent>();

        public void AddReaction(SignalAsset asset, UnityEvent reaction)
        {
            if (asset == null || m_Signals.Contains(asset))
            {
                return;
            }
            m_Signals.Add(asset);
            m_Events.Add(reaction);
        }

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            SignalEmitter emitter = notification as SignalEmitter;
            if (emitter == null || emitter.asset == null || !enabled)
            {
                return;
            }
            int index = m_Signals.IndexOf(emitter.asset);
            if (index >= 0 && m_Events[index] != null)
            {
                m_Events[index].Invoke();
            }
        }
    }
}
