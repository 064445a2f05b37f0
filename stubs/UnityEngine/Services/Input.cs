// Stands in for the Unity engine (UnityEngine.Input, the legacy input manager): keys, buttons, axes and the
// mouse answer from values the start program feeds in with the Set* methods (not part of Unity's API).
// The frame loop calls NextFrame() at the start of each frame: a key, button or mouse button that went down
// (or up) since the previous frame reads GetKeyDown (or ...Up) true for exactly that frame.
// Unknown axes read 0 (Unity throws for an axis name not in its input settings); there is no joystick.
// The start program may give the project's Input Manager entries (DefineButton, DefineAxis: Unity reads them from
// the project settings): a button or axis name then also answers from its keys, with no smoothing (the raw value),
// and a mouse movement axis (DefineMouseAxis) from how far the mouse moved since the previous frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly object s_Lock = new object();
        private static readonly Edges<KeyCode> s_Keys = new Edges<KeyCode>();
        private static readonly Edges<string> s_Buttons = new Edges<string>();
        private static readonly Edges<int> s_MouseButtons = new Edges<int>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static Vector3 s_MousePosition;
        private static Vector3 s_MousePositionLastFrame;
        private static Vector3 s_MouseDelta;
        private static readonly List<VirtualAxis> s_VirtualAxes = new List<VirtualAxis>();
        private static readonly List<MouseAxis> s_MouseAxes = new List<MouseAxis>();

        // ---- fed by the start program ----

        public static void SetKey(KeyCode key, bool down)
        {
            lock (s_Lock) { s_Keys.Set(key, down); }
        }

        public static void SetButton(string buttonName, bool down)
        {
            lock (s_Lock) { s_Buttons.Set(buttonName, down); }
        }

        public static void SetAxis(string axisName, float value)
        {
            lock (s_Lock) { s_Axes[axisName] = value; }
        }

        public static void SetMousePosition(Vector3 position)
        {
            lock (s_Lock) { s_MousePosition = position; }
        }

        public static void SetMouseButton(int button, bool down)
        {
            lock (s_Lock) { s_MouseButtons.Set(button, down); }
        }

        /// <summary>Start program only: an Input Manager button, held while any of its keys is.</summary>
        public static void DefineButton(string buttonName, params KeyCode[] keys)
        {
            lock (s_Lock) { s_VirtualAxes.Add(new VirtualAxis(buttonName, new KeyCode[0], keys)); }
        }

        /// <summary>Start program only: an Input Manager key axis, -1 while a negative key is held, +1 while a positive one
        /// is (both: 0). Its positive keys also make it a button of that name, as in Unity.</summary>
        public static void DefineAxis(string axisName, KeyCode negative, KeyCode positive, KeyCode altNegative, KeyCode altPositive)
        {
            lock (s_Lock)
            {
                s_VirtualAxes.Add(new VirtualAxis(axisName, new KeyCode[] { negative, altNegative }, new KeyCode[] { positive, altPositive }));
            }
        }

        /// <summary>Start program only: an Input Manager mouse movement axis (0 x, 1 y), the mouse's movement since the
        /// previous frame, in pixels, times the sensitivity.</summary>
        public static void DefineMouseAxis(string axisName, int axis, float sensitivity)
        {
            lock (s_Lock) { s_MouseAxes.Add(new MouseAxis(axisName, axis, sensitivity)); }
        }

        /// <summary>EngineLoop.Reset: a fresh player, nothing held, no Input Manager entries.</summary>
        internal static void Reset()
        {
            lock (s_Lock)
            {
                s_Keys.Clear();
                s_Buttons.Clear();
                s_MouseButtons.Clear();
                s_Axes.Clear();
                s_VirtualAxes.Clear();
                s_MouseAxes.Clear();
                s_MousePosition = Vector3.zero;
                s_MousePositionLastFrame = Vector3.zero;
                s_MouseDelta = Vector3.zero;
            }
        }

        /// <summary>Called by the frame loop at the start of each frame.</summary>
        internal static void NextFrame()
        {
            lock (s_Lock)
            {
                s_Keys.NextFrame();
                s_Buttons.NextFrame();
                s_MouseButtons.NextFrame();
                s_MouseDelta = s_MousePosition - s_MousePositionLastFrame;
                s_MousePositionLastFrame = s_MousePosition;
            }
        }

        // ---- Unity's API ----

        public static bool GetKey(KeyCode key)
        {
            lock (s_Lock) { return s_Keys.IsHeld(key); }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (s_Lock) { return s_Keys.WentDown(key); }
        }

        public static bool GetButton(string buttonName)
        {
            lock (s_Lock) { return buttonName != null && (s_Buttons.IsHeld(buttonName) || AnyKey(buttonName, true, false)); }
        }

        public static bool GetButtonDown(string buttonName)
        {
            lock (s_Lock) { return buttonName != null && (s_Buttons.WentDown(buttonName) || AnyKey(buttonName, true, true)); }
        }

        public static float GetAxis(string axisName)
        {
            lock (s_Lock)
            {
                float value;
                if (axisName == null || !s_Axes.TryGetValue(axisName, out value))
                {
                    value = 0f;
                }
                // Several entries of one name: the largest reading wins, as in Unity.
                float keys = (AnyKey(axisName, true, false) ? 1f : 0f) - (AnyKey(axisName, false, false) ? 1f : 0f);
                value = Mathf.Abs(keys) > Mathf.Abs(value) ? keys : value;
                foreach (MouseAxis axis in s_MouseAxes)
                {
                    float moved = axis.name == axisName ? s_MouseDelta[axis.axis] * axis.sensitivity : 0f;
                    value = Mathf.Abs(moved) > Mathf.Abs(value) ? moved : value;
                }
                return value;
            }
        }

        public static bool GetMouseButton(int button)
        {
            lock (s_Lock) { return s_MouseButtons.IsHeld(button); }
        }

        public static bool GetMouseButtonDown(int button)
        {
            lock (s_Lock) { return s_MouseButtons.WentDown(button); }
        }

        public static bool GetMouseButtonUp(int button)
        {
            lock (s_Lock) { return s_MouseButtons.WentUp(button); }
        }

        public static Vector3 mousePosition
        {
            get { lock (s_Lock) { return s_MousePosition; } }
        }

        public static string[] GetJoystickNames()
        {
            return new string[0];
        }

        /// <summary>A positive (or negative) key of a defined axis or button of that name is held (or went down this frame).</summary>
        private static bool AnyKey(string name, bool positive, bool wentDown)
        {
            foreach (VirtualAxis axis in s_VirtualAxes)
            {
                if (axis.name != name)
                {
                    continue;
                }
                foreach (KeyCode key in positive ? axis.positive : axis.negative)
                {
                    if (key != KeyCode.None && (wentDown ? s_Keys.WentDown(key) : s_Keys.IsHeld(key)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private sealed class VirtualAxis
        {
            public readonly string name;
            public readonly KeyCode[] negative;
            public readonly KeyCode[] positive;

            public VirtualAxis(string name, KeyCode[] negative, KeyCode[] positive)
            {
                this.name = name;
                this.negative = negative;
                this.positive = positive;
            }
        }

        private sealed class MouseAxis
        {
            public readonly string name;
            public readonly int axis;
            public readonly float sensitivity;

            public MouseAxis(string name, int axis, float sensitivity)
            {
                this.name = name;
                this.axis = axis;
                this.sensitivity = sensitivity;
            }
        }

        /// <summary>Held state of a set of keys, and which of them went down or up since the previous frame.</summary>
        private sealed class Edges<TKey>
        {
            private readonly HashSet<TKey> m_Held = new HashSet<TKey>();
            private readonly HashSet<TKey> m_PendingDown = new HashSet<TKey>();
            private readonly HashSet<TKey> m_PendingUp = new HashSet<TKey>();
            private readonly HashSet<TKey> m_DownThisFrame = new HashSet<TKey>();
            private readonly HashSet<TKey> m_UpThisFrame = new HashSet<TKey>();

            public void Set(TKey key, bool down)
            {
                if (down)
                {
                    if (m_Held.Add(key))
                    {
                        m_PendingDown.Add(key);
                    }
                }
                else if (m_Held.Remove(key))
                {
                    m_PendingUp.Add(key);
                }
            }

            public void NextFrame()
            {
                m_DownThisFrame.Clear();
                m_DownThisFrame.UnionWith(m_PendingDown);
                m_PendingDown.Clear();
                m_UpThisFrame.Clear();
                m_UpThisFrame.UnionWith(m_PendingUp);
                m_PendingUp.Clear();
            }

            public void Clear()
            {
                m_Held.Clear();
                m_PendingDown.Clear();
                m_PendingUp.Clear();
                m_DownThisFrame.Clear();
                m_UpThisFrame.Clear();
            }

            public bool IsHeld(TKey key)
            {
                return m_Held.Contains(key);
            }

            public bool WentDown(TKey key)
            {
                return m_DownThisFrame.Contains(key);
            }

            public bool WentUp(TKey key)
            {
                return m_UpThisFrame.Contains(key);
            }
        }
    }
}
