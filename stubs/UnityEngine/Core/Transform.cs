// Stands in for the Unity engine (UnityEngine.Transform): a real hierarchy with local position, rotation and
// scale; world values, matrices and directions are computed through the parents.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        static long s_ChangeStamp;

        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;
        bool m_HasChangedFlag = true;
        long m_ChangedStamp;
        long m_ClearedStamp;

        protected Transform()
        {
        }

        void MarkChanged()
        {
            m_ChangedStamp = ++s_ChangeStamp;
        }

        // ---- Local values ----

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; MarkChanged(); }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; MarkChanged(); }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; MarkChanged(); }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        // ---- World values ----

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // ---- Conversions ----

        public Vector3 TransformPoint(Vector3 position)
        {
            return localToWorldMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return worldToLocalMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            return localToWorldMatrix.MultiplyVector(vector);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            return worldToLocalMatrix.MultiplyVector(vector);
        }

        // ---- Moving ----

        public void LookAt(Transform target)
        {
            if (target != null)
            {
                LookAt(target.position);
            }
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        /// <summary>Turns forward towards the point, with up as near worldUp as it can be.</summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = m_LocalRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
            rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
        }

        /// <summary>
        /// This stub has no single-argument Translate. In Unity, Translate(Vector3) moves in
        /// Space.Self.
        /// </summary>
        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        // ---- Change flag ----

        public bool hasChanged
        {
            get
            {
                if (m_HasChangedFlag)
                {
                    return true;
                }
                for (Transform t = this; t != null; t = t.m_Parent)
                {
                    if (t.m_ChangedStamp > m_ClearedStamp)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                m_HasChangedFlag = value;
                if (!value)
                {
                    m_ClearedStamp = s_ChangeStamp;
                }
            }
        }

        // ---- Hierarchy ----

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == (object)m_Parent)
            {
                return;
            }
            if (m_Destroyed || (p != null && p.m_Destroyed))
            {
                return;
            }
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("SetParent: " + name + " can't be parented to itself or to one of its children.");
                return;
            }
            GameObject go = m_GameObject;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = go.activeInHierarchy;

            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            else
            {
                SceneManager.RemoveRoot(go);
            }
            m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(this);
                SetSceneInSubtree(p.m_GameObject.m_Scene);
            }
            else
            {
                SceneManager.AddRoot(go, go.m_Scene ?? SceneManager.ActiveSceneData());
            }

            if (worldPositionStays)
            {
                m_LocalPosition = p == null ? worldPos : p.worldToLocalMatrix.MultiplyPoint3x4(worldPos);
                m_LocalRotation = p == null ? worldRot : Quaternion.Inverse(p.rotation) * worldRot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Divide(worldScale.x, ps.x, m_LocalScale.x), Divide(worldScale.y, ps.y, m_LocalScale.y),
                    Divide(worldScale.z, ps.z, m_LocalScale.z));
            }
            MarkChanged();

            bool nowActive = go.activeInHierarchy;
            if (wasActive != nowActive)
            {
                Activation.HierarchyChanged(go, nowActive);
            }
            Messages.ParentChanged(this);
        }

        static float Divide(float a, float b, float fallback)
        {
            return Math.Abs(b) > 1e-12f ? a / b : fallback;
        }

        internal void SetSceneInSubtree(SceneData scene)
        {
            m_GameObject.m_Scene = scene;
            foreach (Transform child in m_Children)
            {
                child.SetSceneInSubtree(scene);
            }
        }

        /// <summary>Takes the place of another transform of the same GameObject (a RectTransform added to it).</summary>
        internal void TakeOver(Transform old)
        {
            m_LocalPosition = old.m_LocalPosition;
            m_LocalRotation = old.m_LocalRotation;
            m_LocalScale = old.m_LocalScale;
            m_Parent = old.m_Parent;
            if (m_Parent != null)
            {
                int i = m_Parent.m_Children.IndexOf(old);
                m_Parent.m_Children[i] = this;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = this;
                m_Children.Add(child);
            }
            old.m_Children.Clear();
            MarkChanged();
        }

        /// <summary>Takes a destroyed hierarchy out of its parent or scene.</summary>
        internal void DetachForDestroy()
        {
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
                m_Parent = null;
            }
            else
            {
                SceneManager.RemoveRoot(m_GameObject);
            }
        }

        /// <summary>Puts a new (cloned) hierarchy under a parent or at a scene root, without activation.</summary>
        internal void AttachNew(Transform p, SceneData scene)
        {
            m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(this);
                SetSceneInSubtree(p.m_GameObject.m_Scene);
            }
            else
            {
                SetSceneInSubtree(scene);
                SceneManager.AddRoot(m_GameObject, scene);
            }
        }

        internal void CopyLocalFrom(Transform source)
        {
            m_LocalPosition = source.m_LocalPosition;
            m_LocalRotation = source.m_LocalRotation;
            m_LocalScale = source.m_LocalScale;
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws ArgumentOutOfRangeException in this stub. Unity throws
            // a UnityException with the same message.
            if (index < 0 || index >= m_Children.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Transform child out of bounds");
            }
            return m_Children[index];
        }

        public int GetSiblingIndex()
        {
            if (m_Parent != null)
            {
                return m_Parent.m_Children.IndexOf(this);
            }
            return SceneManager.RootIndex(m_GameObject);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if ((object)t == (object)parent)
                {
                    return true;
                }
            }
            return false;
        }

        public Transform Find(string n)
        {
            // A null name gives null in this stub. Unity throws ArgumentNullException for it.
            if (n == null)
            {
                return null;
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return new ChildEnumerator(this);
        }

        sealed class ChildEnumerator : IEnumerator
        {
            readonly Transform m_Outer;
            int m_Index = -1;

            internal ChildEnumerator(Transform outer)
            {
                m_Outer = outer;
            }

            public object Current
            {
                get { return m_Outer.GetChild(m_Index); }
            }

            public bool MoveNext()
            {
                return ++m_Index < m_Outer.childCount;
            }

            public void Reset()
            {
                m_Index = -1;
            }
        }
    }
}
