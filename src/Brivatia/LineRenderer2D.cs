/*
 * Static calls queue 2D line segments into a single instance. The instance is added to the main
 * camera the first time it is needed and gets the "m_line_white" material from Resources. After
 * the camera renders, the queued points are drawn as GL lines in an orthographic 0 to 1 screen
 * space, and the buffer is then cleared. Callers must therefore add their lines again every frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class LineRenderer2D : MonoBehaviour
    {
        /// <summary>
        /// Created on the main camera's GameObject so that its OnPostRender callback runs after
        /// that camera renders.
        /// </summary>
        public static LineRenderer2D _instance = null;
        public Material mat;

        static private bool EnsureExists()
        {
            if (_instance != null)
            {
                return true;
            }

            // With no main camera nothing is created, and the lines passed in are dropped.
            if (Camera.main)
            {
                _instance = Camera.main.gameObject.AddComponent<LineRenderer2D>();
                if (_instance)
                {
                    _instance.mat = Resources.Load("m_line_white") as Material;
                }
            }

            return _instance != null;
        }
        static public void AddLineRel(Vector2 pointA, Vector2 pointB)
        {
            if (!EnsureExists())
            {
                return;
            }

            if (_instance)
            {
                // Each call adds two points, and GL.LINES pairs consecutive points into a segment.
                _instance.verts.Add(pointA);
                _instance.verts.Add(pointB);
            }
        }

        static public void AddLineRel(float x1, float y1, float x2, float y2)
        {
            if (!EnsureExists())
            {
                return;
            }

            if (_instance)
            {
                _instance.verts.Add(new Vector2(x1, y1));
                _instance.verts.Add(new Vector2(x2, y2));
            }
        }

        void ClearBuffer()
        {
            verts.Clear();
        }

        private List<Vector3> verts = new List<Vector3>();


        //-------------------------------------------------------------------------
        void OnPostRender()
        {
            if (!mat)
            {
                Debug.LogError("Please Assign a material on the inspector " + name);
                return;
            }

            GL.PushMatrix();
            mat.SetPass(0);
            // LoadOrtho maps 0 to 1 across the screen, so (0.5,0.5) is the screen centre whatever
            // the resolution.
            GL.LoadOrtho();

            GL.Begin(GL.LINES);
            GL.Color(Color.white);

            for (int i = 0; i < verts.Count; i++)
            {
                GL.Vertex(verts[i]);
            }

            GL.End();
            GL.PopMatrix();
            // Clearing after each draw makes every line last for a single rendered frame.
            ClearBuffer();
        }

    }
}
