// Stands in for the Unity engine: the player loop's lists of enabled components per phase, kept in
// [DefaultExecutionOrder] order (lower first), then in creation order.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The scripts that have one message (Update, LateUpdate, FixedUpdate or OnGUI), sorted for calling.</summary>
    internal sealed class PhaseList
    {
        readonly List<Component> m_Items = new List<Component>();
        Component[] m_Snapshot = new Component[0];
        bool m_Changed;

        internal static int Compare(Component a, Component b)
        {
            int c = a.Info.order.CompareTo(b.Info.order);
            return c != 0 ? c : a.m_Seq.CompareTo(b.m_Seq);
        }

        int IndexOf(Component c)
        {
            int lo = 0;
            int hi = m_Items.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                int cmp = Compare(m_Items[mid], c);
                if (cmp == 0)
                {
                    return mid;
                }
                if (cmp < 0)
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

        internal void Add(Component c)
        {
            int i = IndexOf(c);
            if (i < 0)
            {
                m_Items.Insert(~i, c);
                m_Changed = true;
            }
        }

        internal void Remove(Component c)
        {
            int i = IndexOf(c);
            if (i >= 0)
            {
                m_Items.RemoveAt(i);
                m_Changed = true;
            }
        }

        internal Component[] Snapshot()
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
            m_Snapshot = new Component[0];
            m_Changed = false;
        }
    }

    internal static class ScriptRegistry
    {
        static long s_Seq;
        internal static readonly PhaseList fixedUpdates = new PhaseList();
        internal static readonly PhaseList updates = new PhaseList();
        internal static readonly PhaseList lateUpdates = new PhaseList();
        internal static readonly PhaseList guis = new PhaseList();
        static readonly List<Component> s_PendingStart = new List<Component>();

        internal static long NextSeq()
        {
            return ++s_Seq;
        }

        /// <summary>A script became enabled on an active object.</summary>
        internal static void Add(Component c)
        {
            ScriptInfo info = c.Info;
            if (info.FixedUpdate != null)
            {
                fixedUpdates.Add(c);
            }
            if (info.Update != null)
            {
                updates.Add(c);
            }
            if (info.LateUpdate != null)
            {
                lateUpdates.Add(c);
            }
            if (info.OnGUI != null)
            {
                guis.Add(c);
            }
            if (!c.m_Started && !c.m_StartQueued)
            {
                c.m_StartQueued = true;
                s_PendingStart.Add(c);
            }
        }

        internal static void Remove(Component c)
        {
            ScriptInfo info = c.Info;
            if (info.FixedUpdate != null)
            {
                fixedUpdates.Remove(c);
            }
            if (info.Update != null)
            {
                updates.Remove(c);
            }
            if (info.LateUpdate != null)
            {
                lateUpdates.Remove(c);
            }
            if (info.OnGUI != null)
            {
                guis.Remove(c);
            }
        }

        /// <summary>Start for every script enabled since the last Start phase, in execution order.</summary>
        internal static void RunStarts()
        {
            if (s_PendingStart.Count == 0)
            {
                return;
            }
            Component[] batch = s_PendingStart.ToArray();
            s_PendingStart.Clear();
            Array.Sort(batch, PhaseList.Compare);
            foreach (Component c in batch)
            {
                c.m_StartQueued = false;
                if (c.m_Live && !c.m_Started && !c.m_Destroyed)
                {
                    c.RunStart();
                }
            }
        }

        /// <summary>Calls one update message on every started script of the list that is still enabled.</summary>
        internal static void Run(PhaseList list, Func<ScriptInfo, MethodInfo> message)
        {
            foreach (Component c in list.Snapshot())
            {
                if (c.m_Live && c.m_Started && !c.m_Destroyed)
                {
                    Messages.Call(c, message(c.Info));
                }
            }
        }

        internal static void Clear()
        {
            fixedUpdates.Clear();
            updates.Clear();
            lateUpdates.Clear();
            guis.Clear();
            s_PendingStart.Clear();
        }
    }
}
