// Stands in for the Unity engine (UnityEngine.MonoBehaviour): scripts get Awake, OnEnable, Start, the update
// messages, OnDisable and OnDestroy from the stand-in player loop (EngineLoop), plus coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        ScriptInfo m_Info;
        internal readonly long m_Seq;
        internal bool m_Awoken;
        internal bool m_Live;
        internal bool m_Started;
        internal bool m_StartQueued;
        internal List<Coroutine> m_Coroutines;

        public MonoBehaviour()
        {
            m_Seq = ScriptRegistry.NextSeq();
        }

        internal ScriptInfo Info
        {
            get
            {
                if (m_Info == null)
                {
                    m_Info = ScriptInfo.Get(GetType());
                }
                return m_Info;
            }
        }

        internal override void OnHierarchyActivated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Messages.Call(this, Info.Awake);
                if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (m_Enabled && !m_Live)
            {
                GoLive();
            }
        }

        internal override void OnHierarchyDeactivated()
        {
            if (m_Live)
            {
                GoDormant();
            }
            Coroutines.StopAll(this);
        }

        internal override void OnEnabledChanged()
        {
            if (!m_Awoken || m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (m_Enabled && !m_Live)
            {
                GoLive();
            }
            else if (!m_Enabled && m_Live)
            {
                GoDormant();
            }
        }

        internal override bool IsActiveAndEnabled()
        {
            return m_Live;
        }

        void GoLive()
        {
            m_Live = true;
            ScriptRegistry.Add(this);
            Messages.Call(this, Info.OnEnable);
        }

        void GoDormant()
        {
            m_Live = false;
            ScriptRegistry.Remove(this);
            Messages.Call(this, Info.OnDisable);
        }

        /// <summary>First half of destruction: OnDisable if live; coroutines and invokes end.</summary>
        internal void PrepareDestroy()
        {
            if (m_Live)
            {
                GoDormant();
            }
            Coroutines.StopAll(this);
            Invokes.CancelAll(this);
        }

        internal override void OnDestroying()
        {
            PrepareDestroy();
            if (m_Awoken)
            {
                Messages.Call(this, Info.OnDestroy);
            }
        }

        internal void RunStart()
        {
            m_Started = true;
            object result = Messages.Call(this, Info.Start);
            IEnumerator routine = result as IEnumerator;
            if (routine != null && !m_Destroyed && m_GameObject.activeInHierarchy)
            {
                Coroutines.Start(this, routine, null);
            }
        }

        // ---- Coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (!CanRunCoroutines())
            {
                return null;
            }
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Messages.FindMethod(GetType(), methodName, Type.EmptyTypes);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (!CanRunCoroutines())
            {
                return null;
            }
            IEnumerator routine = Messages.Call(this, m) as IEnumerator;
            return routine != null ? Coroutines.Start(this, routine, methodName) : null;
        }

        bool CanRunCoroutines()
        {
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return false;
            }
            return true;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
            {
                Coroutines.Stop(routine);
            }
        }

        public void StopAllCoroutines()
        {
            Coroutines.StopAll(this);
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time)
        {
            Invokes.Add(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Invokes.Add(this, methodName, time, repeatRate);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
