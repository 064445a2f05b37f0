// Stands in for the Unity engine (UnityEngine.AsyncOperation): scene loads and unloads finish over the
// following frames, driven by the stand-in player loop; a plain new AsyncOperation() is already done.
using System;

namespace UnityEngine
{
    public class AsyncOperation
    {
        internal bool m_IsDone;
        internal float m_Progress;
        bool m_AllowSceneActivation = true;
        bool m_CompletedFired;
        Action<AsyncOperation> m_Completed;

        /// <summary>An operation that has already finished.</summary>
        public AsyncOperation()
        {
            m_IsDone = true;
            m_Progress = 1f;
            m_CompletedFired = true;
        }

        internal AsyncOperation(bool pending)
        {
            m_IsDone = !pending;
            m_Progress = pending ? 0f : 1f;
            m_CompletedFired = !pending;
        }

        public bool isDone
        {
            get { return m_IsDone; }
        }

        /// <summary>A scene load stops at exactly 0.9 until activation is allowed, as in Unity.</summary>
        public float progress
        {
            get { return m_Progress; }
        }

        public bool allowSceneActivation
        {
            get { return m_AllowSceneActivation; }
            set { m_AllowSceneActivation = value; }
        }

        /// <summary>Handlers added after completion are called at once, as in Unity.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_CompletedFired)
                {
                    Invoke(value);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove
            {
                m_Completed -= value;
            }
        }

        internal void Complete()
        {
            m_IsDone = true;
            m_Progress = 1f;
            m_CompletedFired = true;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            if (handlers != null)
            {
                foreach (Delegate d in handlers.GetInvocationList())
                {
                    Invoke((Action<AsyncOperation>)d);
                }
            }
        }

        void Invoke(Action<AsyncOperation> handler)
        {
            if (handler == null)
            {
                return;
            }
            try
            {
                handler(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
