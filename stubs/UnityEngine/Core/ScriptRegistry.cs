// Stands in for the Unity engine: the player loop's lists of enabled scripts per phase, kept in
// [DefaultExecutionOrder] order (lower first), then in creation order.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The scripts that have one message (Update, LateUpdate or FixedUpdate), sorted for calling.</summary>
    internal sealed class PhaseList
    {
        readonly List<MonoBehaviour> m_Items = new List<MonoBehaviour>();
        MonoBehaviour[] m_Snapshot = new MonoBehaviour[0];
        bool m_Changed;

        static int Compare(MonoBehaviour a, MonoBehaviour b)
        {
            int c = a.Info.order.CompareTo(b.Info.order);
            return c != 0 ? c : a.m_Seq.CompareTo(b.m_Seq);
        }

        int IndexOf(MonoBehaviour mb)
        {
            int lo = 0;
            int hi = m_Items.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                int c = Compare(m_Items[mid], mb);
                if (c == 0)
                {
                    return mid;
                }
                if (c < 0)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            return ~lo;
        }

        internal void Add(MonoBehaviour mb)
        {
            int i = IndexOf(mb);
            if (i < 0)
            {
                m_Items.Insert(~i, mb);
                m_Changed = true;
            }
        }

        internal void Remove(MonoBehaviour mb)
        {
            int i = IndexOf(mb);
            if (i >= 0)
            {
                m_Items.RemoveAt(i);
                m_Changed = true;
            }
        }

        internal MonoBehaviour[] Snapshot()
        {
            if (m_Changed)
            {
                m_Snapshot = m_Items.ToArray();
                m_Changed = false;
            }
            return m_Snapshot;
        }

        internal void Clear()
        {
            m_Items.Clear();
            m_Snapshot = new MonoBehaviour[0];
            m_Changed = false;
        }
    }

    internal static class ScriptRegistry
    {
        static long s_Seq;
        internal static readonly PhaseList fixedUpdates = new PhaseList();
        internal static readonly PhaseList updates = new PhaseList();
        internal static readonly PhaseList lateUpdates = new PhaseList();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();

        internal static long NextSeq()
        {
            return ++s_Seq;
        }

        /// <summary>A script became enabled on an active object.</summary>
        internal static void Add(MonoBehaviour mb)
        {
            ScriptInfo info = mb.Info;
            if (info.FixedUpdate != null)
            {
                fixedUpdates.Add(mb);
            }
            if (info.Update != null)
            {
                updates.Add(mb);
            }
            if (info.LateUpdate != null)
            {
                lateUpdates.Add(mb);
            }
            if (!mb.m_Started && !mb.m_StartQueued)
            {
                mb.m_StartQueued = true;
                s_PendingStart.Add(mb);
            }
        }

        internal static void Remove(MonoBehaviour mb)
        {
            ScriptInfo info = mb.Info;
            if (info.FixedUpdate != null)
            {
                fixedUpdates.Remove(mb);
            }
            if (info.Update != null)
            {
                updates.Remove(mb);
            }
            if (info.LateUpdate != null)
            {
                lateUpdates.Remove(mb);
            }
        }

        /// <summary>Start for every script enabled since the last Start phase, in execution order.</summary>
        internal static void RunStarts()
        {
            if (s_PendingStart.Count == 0)
            {
                return;
            }
            MonoBehaviour[] batch = s_PendingStart.ToArray();
            s_PendingStart.Clear();
            Array.Sort(batch, (a, b) =>
            {
                int c = a.Info.order.CompareTo(b.Info.order);
                return c != 0 ? c : a.m_Seq.CompareTo(b.m_Seq);
            });
            foreach (MonoBehaviour mb in batch)
            {
                mb.m_StartQueued = false;
                if (mb.m_Live && !mb.m_Started && !mb.m_Destroyed)
                {
                    mb.RunStart();
                }
            }
        }

        /// <summary>Calls one update message on every started script of the list that is still enabled.</summary>
        internal static void Run(PhaseList list, Func<ScriptInfo, MethodInfo> message)
        {
            foreach (MonoBehaviour mb in list.Snapshot())
            {
                if (mb.m_Live && mb.m_Started && !mb.m_Destroyed)
                {
                    Messages.Call(mb, message(mb.Info));
                }
            }
        }

        internal static void Clear()
        {
            fixedUpdates.Clear();
            updates.Clear();
            lateUpdates.Clear();
            s_PendingStart.Clear();
        }
    }
}
