// Stands in for the Unity engine (UnityEngine.Camera, CameraType, CameraClearFlags, RenderingPath): nothing is
// rendered; settings are kept, and the projection math (world <-> viewport/screen, rays) is real, with Unity's
// conventions: the camera looks along +Z, the view matrix flips Z, viewport (0,0) is bottom-left and z is the
// distance along the view axis. Screen size comes from Screen unless a target texture is set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraType
    {
        Game = 1,
        SceneView = 2,
        Preview = 4,
        VR = 8,
        Reflection = 16
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        VertexLit = 0,
        Forward = 1,
        DeferredLighting = 2,
        DeferredShading = 3
    }

    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> s_Cameras = new List<Camera>();

        private const float k_SensorHeight = 24f;
        private float m_FieldOfView = 60f;

        public Camera()
        {
            enabled = true;
            lock (s_Cameras) s_Cameras.Add(this);
        }

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                lock (s_Cameras)
                {
                    s_Cameras.RemoveAll(c => c == null);
                    foreach (Camera c in s_Cameras)
                    {
                        if (!c.IsLive()) continue;
                        GameObject go = c.gameObject;
                        if (go != null && go.tag == "MainCamera") return c;
                        if (first == null) first = c;
                    }
                }
                return first;
            }
        }

        /// <summary>Set by Unity only while a camera renders; nothing renders here.</summary>
        public static Camera current { get { return null; } }

        public CameraType cameraType { get; set; } = CameraType.Game;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture { get; set; }
        public float orthographicSize { get; set; } = 5f;

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>In millimetres, on a 36x24 sensor; tied to fieldOfView.</summary>
        public float focalLength
        {
            get { return k_SensorHeight * 0.5f / (float)Math.Tan(m_FieldOfView * Math.PI / 360.0); }
            set { if (value > 0f) m_FieldOfView = (float)(2.0 * Math.Atan(k_SensorHeight * 0.5 / value) * 180.0 / Math.PI); }
        }

        public float aspect
        {
            get
            {
                int h = PixelHeight;
                return h > 0 ? (float)PixelWidth / h : 1f;
            }
        }

        /// <summary>World to camera space: the inverse of the camera's unscaled transform, with Z flipped.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Transform t = transform;
                Vector3 pos = t != null ? t.position : Vector3.zero;
                Quaternion rot = t != null ? t.rotation : Quaternion.identity;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(pos, rot, Vector3.one).inverse;
            }
        }

        /// <summary>A perspective projection from fieldOfView, aspect and the clip planes.</summary>
        public Matrix4x4 projectionMatrix
        {
            get { return RenderMath.Perspective(m_FieldOfView, aspect, nearClipPlane, farClipPlane); }
        }

        /// <summary>Nothing is rendered.</summary>
        public void Render() { }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = Math.Abs(clip.w) < 1e-20f ? 1e-20f : clip.w;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }

        /// <summary>position: pixels, with z the distance along the view axis.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorld(ScreenToViewport(position));
        }

        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 vp = ScreenToViewport(pos);
            Vector3 near = ViewportToWorld(new Vector3(vp.x, vp.y, nearClipPlane));
            Vector3 far = ViewportToWorld(new Vector3(vp.x, vp.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }

        private Vector3 ScreenToViewport(Vector3 p)
        {
            int w = PixelWidth, h = PixelHeight;
            return new Vector3(w > 0 ? p.x / w : 0f, h > 0 ? p.y / h : 0f, p.z);
        }

        private Vector3 ViewportToWorld(Vector3 v)
        {
            float nx = v.x * 2f - 1f, ny = v.y * 2f - 1f;
            Vector3 onNear = projectionMatrix.inverse.MultiplyPoint(new Vector3(nx, ny, -1f));
            Vector3 view = onNear * (v.z / -onNear.z);
            return worldToCameraMatrix.inverse.MultiplyPoint3x4(view);
        }

        private int PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        private int PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        private bool IsLive()
        {
            if (!enabled) return false;
            GameObject go = gameObject;
            return go == null || go.activeInHierarchy;
        }
    }
}
