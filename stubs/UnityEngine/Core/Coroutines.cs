// Stands in for the Unity engine (UnityEngine.Coroutine, WaitForSeconds, WaitForEndOfFrame,
// CustomYieldInstruction): coroutines resumed by the stand-in player loop the way Unity resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Coroutine, Async }

        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal Wait m_Wait;
        internal int m_WaitFrame;
        internal double m_ResumeTime;
        internal object m_WaitOn;
        internal bool m_Done;
        internal bool m_Stepping;
        internal List<Coroutine> m_Waiters;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
        public WaitForEndOfFrame()
        {
        }
    }

    /// <summary>Waits while keepWaiting is true; the player loop checks it once per frame after Update.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>Runs coroutines: a stack of enumerators per coroutine, resumed at the points Unity resumes them.</summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            // This method does not check the owner's state: the coroutine starts even on an
            // inactive game object, whereas Unity's StartCoroutine refuses one with an error.
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Stack.Push(routine);
            if (owner.m_Coroutines == null)
            {
                owner.m_Coroutines = new List<Coroutine>();
            }
            owner.m_Coroutines.Add(co);
            s_All.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Advances a coroutine until it yields something to wait for, or ends.</summary>
        static void Step(Coroutine co)
        {
            if (co.m_Done || co.m_Stepping)
            {
                return;
            }
            co.m_Stepping = true;
            try
            {
                while (!co.m_Done)
                {
                    IEnumerator top = co.m_Stack.Peek();
                    bool moved;
                    try
                    {
                        moved = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Finish(co);
                        return;
                    }
                    if (co.m_Done)
                    {
                        return;
                    }
                    if (!moved)
                    {
                        co.m_Stack.Pop();
                        if (co.m_Stack.Count == 0)
                        {
                            Finish(co);
                            return;
                        }
                        continue;
                    }
                    if (!SetWait(co, top.Current))
                    {
                        return;
                    }
                }
            }
            finally
            {
                co.m_Stepping = false;
            }
        }

        /// <summary>Records what the coroutine waits for; false means it waits, true means go on at once.</summary>
        static bool SetWait(Coroutine co, object yielded)
        {
            co.m_WaitFrame = Time.frameCount;
            co.m_WaitOn = null;
            if (yielded == null)
            {
                co.m_Wait = Coroutine.Wait.NextFrame;
                return false;
            }
            WaitForSeconds seconds = yielded as WaitForSeconds;
            if (seconds != null)
            {
                co.m_Wait = Coroutine.Wait.Seconds;
                co.m_ResumeTime = Time.s_Time + seconds.m_Seconds;
                return false;
            }
            if (yielded is WaitForEndOfFrame)
            {
                co.m_Wait = Coroutine.Wait.EndOfFrame;
                return false;
            }
            Coroutine other = yielded as Coroutine;
            if (other != null)
            {
                if (other.m_Done)
                {
                    return true;
                }
                if (other.m_Waiters == null)
                {
                    other.m_Waiters = new List<Coroutine>();
                }
                other.m_Waiters.Add(co);
                co.m_Wait = Coroutine.Wait.Coroutine;
                co.m_WaitOn = other;
                return false;
            }
            AsyncOperation op = yielded as AsyncOperation;
            if (op != null)
            {
                co.m_Wait = Coroutine.Wait.Async;
                co.m_WaitOn = op;
                return false;
            }
            IEnumerator nested = yielded as IEnumerator;
            if (nested != null)
            {
                co.m_Stack.Push(nested);
                return true;
            }
            co.m_Wait = Coroutine.Wait.NextFrame;
            return false;
        }

        static void Finish(Coroutine co)
        {
            Remove(co);
            List<Coroutine> waiters = co.m_Waiters;
            co.m_Waiters = null;
            if (waiters == null)
            {
                return;
            }
            foreach (Coroutine w in waiters)
            {
                if (!w.m_Done && w.m_WaitOn == co)
                {
                    w.m_Wait = Coroutine.Wait.None;
                    Step(w);
                }
            }
        }

        static void Remove(Coroutine co)
        {
            co.m_Done = true;
            s_All.Remove(co);
            if (co.m_Owner.m_Coroutines != null)
            {
                co.m_Owner.m_Coroutines.Remove(co);
            }
        }

        internal static void Stop(Coroutine co)
        {
            if (!co.m_Done)
            {
                Remove(co);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (owner.m_Coroutines == null || owner.m_Coroutines.Count == 0)
            {
                return;
            }
            foreach (Coroutine co in owner.m_Coroutines.ToArray())
            {
                Stop(co);
            }
        }

        /// <summary>After Update: yield null, WaitForSeconds, custom instructions and async operations.</summary>
        internal static void ResumeAfterUpdate()
        {
            if (s_All.Count == 0)
            {
                return;
            }
            Coroutine[] snapshot = s_All.ToArray();
            int frame = Time.frameCount;
            foreach (Coroutine co in snapshot)
            {
                if (co.m_Done || co.m_WaitFrame >= frame)
                {
                    continue;
                }
                bool ready;
                switch (co.m_Wait)
                {
                    case Coroutine.Wait.NextFrame:
                        ready = true;
                        break;
                    case Coroutine.Wait.Seconds:
                        ready = Time.s_Time >= co.m_ResumeTime;
                        break;
                    case Coroutine.Wait.Async:
                        ready = ((AsyncOperation)co.m_WaitOn).isDone;
                        break;
                    default:
                        ready = false;
                        break;
                }
                if (ready)
                {
                    co.m_Wait = Coroutine.Wait.None;
                    Step(co);
                }
            }
        }

        /// <summary>At the end of the frame: WaitForEndOfFrame.</summary>
        internal static void ResumeEndOfFrame()
        {
            if (s_All.Count == 0)
            {
                return;
            }
            foreach (Coroutine co in s_All.ToArray())
            {
                if (!co.m_Done && co.m_Wait == Coroutine.Wait.EndOfFrame)
                {
                    co.m_Wait = Coroutine.Wait.None;
                    Step(co);
                }
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine co in s_All.ToArray())
            {
                Stop(co);
            }
            s_All.Clear();
        }
    }
}
