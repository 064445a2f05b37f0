/*
 * Plots a rolling series of floats as debug lines in front of the main camera. Callers push
 * samples through Add, which keeps only the newest rangeX, and while show is set LateUpdate
 * redraws the axes, a frame and the data each frame. Each sample's index and value are mapped into
 * a pixel rectangle scaled from screenRatio, then turned into world points zPosition in front of
 * the camera with ScreenToWorldPoint. OnGUI separately places the title label.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia {
    public class GraphDraw : MonoBehaviour {
        public bool show = true;
        public string title = "graph";
        public Vector2 titleOffset = new Vector2();
        public Color colourData = Color.yellow;
        public Color colourAxis = Color.white;
        public Color colourFrame = Color.red;
        public float zPosition = 10;
        public int rangeX = 100;
        public float maxY = 1;
        public float minY = -1;
        public float crossSize = 0.01f;
        public Rect screenRatio;

        Rect screenArea = new Rect(); // set in OnGigui for consistent Height vs Width
        List<float> data = new List<float>();

        void LateUpdate() {
            if (show) {
                OnDraw();
            }
        }

        public void Add(float value) {
            data.Add(value);

            // Drops the oldest samples first; with rangeX 100, adding a 101st value removes index
            // 0, and lowering rangeX trims several at once.
            while (data.Count > rangeX) {
                data.RemoveAt(0);
            }
        }

        /// <summary>
        /// Maps value from the minY..maxY range to 0..1, so minY lands on the bottom edge of the
        /// area and maxY on the top.
        /// </summary>
        float NormaliseValue(float value) {
            return Utils.RangeToRange(value, minY, maxY, 0f, 1f);
        }

        /// <summary>
        /// Takes coordinates centred on the middle of the area, where -0.5..0.5 spans it; for
        /// example, (0.5, 0.5) becomes (1, 1), the top-right corner of screenArea.
        /// </summary>
        Vector3 CalcScreenPositionFromCentredNormalised(float x, float y) {
            x += 0.5f; // so centred on 0 works on input
            y += 0.5f;

            Vector3 screenPos = new Vector3(x * screenArea.width, y * screenArea.height, 0);
            screenPos.x += screenArea.x;
            screenPos.y += screenArea.y;
            screenPos.z = zPosition;

            return AppManager.MainCamera.ScreenToWorldPoint(screenPos);
        }

        /// <summary>
        /// Spreads indices over rangeX slots: with rangeX 100 and a width of 400 px, index 50 lands
        /// 200 px right of the area's left edge, and index 99 stops one slot short of the right
        /// edge.
        /// </summary>
        Vector3 CalcScreenPosition(int index, float value) {
            Vector3 screenPos = new Vector3(
                       (index * screenArea.width) / rangeX, // x range
                       NormaliseValue(value) * screenArea.height);

            screenPos.x += screenArea.x;
            screenPos.y += screenArea.y;
            screenPos.z = zPosition;

            return AppManager.MainCamera.ScreenToWorldPoint(screenPos);
        }

        /// <summary>
        /// GUI space measures y down from the top, so y is flipped by subtracting it from
        /// Screen.height, and the rect is shifted by titleOffset; OnDraw rebuilds screenArea in
        /// screen space, so this rect only places the label.
        /// </summary>
        void OnGUI() {
            if (show) {
                // set screen area to be height of screen
                // pinned to left of screen but titlwe might be at side..
                screenArea = new Rect((screenRatio.x + titleOffset.x) * Screen.width,
                    Screen.height - ((screenRatio.y + titleOffset.y) * Screen.height),
                    screenRatio.width * Screen.width,
                    screenRatio.height * Screen.height);

                GUI.Label(screenArea, title);
            }
        }

        /// <summary>
        /// Only height sets the size, giving a square outline: 1.2 puts the corners at ±0.6, which
        /// is -0.1..1.1 of the area, a 10% margin on each side.
        /// </summary>
        void DrawBox(float cx, float cy, float width, float height, Color colour) {
            float half = height * 0.5f;

            Vector3 corner1 = CalcScreenPositionFromCentredNormalised(cx - half, cy - half);
            Vector3 corner2 = CalcScreenPositionFromCentredNormalised(cx + half, cy - half);

            Debug.DrawLine(corner1, corner2, colour, 0, false);

            corner1 = CalcScreenPositionFromCentredNormalised(cx + half, cy - half);
            corner2 = CalcScreenPositionFromCentredNormalised(cx + half, cy + half);

            Debug.DrawLine(corner1, corner2, colour, 0, false);

            corner1 = CalcScreenPositionFromCentredNormalised(cx + half, cy + half);
            corner2 = CalcScreenPositionFromCentredNormalised(cx - half, cy + half);

            Debug.DrawLine(corner1, corner2, colour, 0, false);

            corner1 = CalcScreenPositionFromCentredNormalised(cx - half, cy + half);
            corner2 = CalcScreenPositionFromCentredNormalised(cx - half, cy - half);

            Debug.DrawLine(corner1, corner2, colour, 0, false);
        }

        public void OnDraw() {
            if (!show) {
                return;
            }

            // set screen area to be height of screen
            // pinned to left of screen but titlwe might be at side..
            screenArea = new Rect(screenRatio.x * Screen.width,
                screenRatio.y * Screen.height,
                screenRatio.width * Screen.width,
                screenRatio.height * Screen.height);

            // draw axis..

            // x axis

            Vector3 p0 = CalcScreenPosition(0, 0);
            // The x axis sits at value 0, which is the vertical middle of the area only when minY
            // is -maxY, as with the default -1..1.
            Vector3 p1 = CalcScreenPosition(rangeX - 1, 0);

            DebugManager.DrawArrow(p0, p1, colourAxis, 0.04f, false, false);

            // y axis
            p0 = CalcScreenPosition(0, maxY);
            p1 = CalcScreenPosition(0, minY);

            Debug.DrawLine(p0, p1, colourAxis);
            // Two boxes of almost the same size are drawn nearly on top of each other to thicken
            // the frame.
            DrawBox(0f, 0f, 1.2f, 1.2f, colourFrame);
            DrawBox(0f, 0f, 1.19f, 1.19f, colourFrame);

            // draw data
            Vector3 pos3d = new Vector3();

            // Each segment joins the previous sample, held in pos3d, to the current one; the first
            // sample only starts the line.
            for (int i = 0; i < data.Count; i++) {
                // screen
                Vector3 current = CalcScreenPosition(i, data[i]);

                if (i > 0) {
                    Debug.DrawLine(pos3d, current, colourData, 0, false);
                }

                // draw cross at points except for final point
                if (i > 0 && i < data.Count - 1) {
                    // Besides the last sample, the first also gets no cross, since i > 0 is
                    // required.
                    DebugManager.DrawCross(current, crossSize, colourData);
                }

                pos3d = current;
            }
        }
    }
}
