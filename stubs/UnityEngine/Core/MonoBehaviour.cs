// Stands in for the Unity engine (UnityEngine.MonoBehaviour): scripts get Awake, OnEnable, Start, the update
// messages, OnDisable and OnDestroy from the stand-in player loop (EngineLoop, through Component), plus
// coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> m_Coroutines;

        /// <summary>Coroutines stop when the GameObject is deactivated (not when the script is disabled).</summary>
        internal override void OnHierarchyDeactivated()
        {
            base.OnHierarchyDeactivated();
            Coroutines.StopAll(this);
        }

        internal override void PrepareDestroy()
        {
            base.PrepareDestroy();
            Coroutines.StopAll(this);
            Invokes.CancelAll(this);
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
            return Coroutines.Start(this, routine);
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
            return routine != null ? Coroutines.Start(this, routine) : null;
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

        public void CancelInvoke(string methodName)
        {
            Invokes.CancelAll(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
