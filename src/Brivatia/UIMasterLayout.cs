/*
 * Holds the master region that layout items are placed inside, plus the font scaling rule. A
 * master instance registers itself as the static singleton in Start. Layout items pass their rects
 * through ConvertToContainedCentredRect, and the style decides whether the region's width, height
 * or neither is adjusted by the screen aspect helpers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    public class UIMasterLayout : MonoBehaviour
    {
        public enum eStyle
        {
            Standard,
            CalcWidthFromHeight,
            CalcHeightFromWidth,
            AutoSizeLongerEdge
        }
        public eStyle style;

        public float defaultFontSize = 32;
        public float defaultScreenheight = 1024;

        public Rect masterScreenRectCentred = new Rect(0.5f, 0.5f, 1f, 1f);

        public static UIMasterLayout _instance;

        public static UIMasterLayout singleton
        {
            get { return _instance; }
        }

        void Start()
        {
            _instance = this;
        }

        public Rect ConvertToContainedCentredRect(Rect rect)
        {
            Rect masterRect = new Rect(masterScreenRectCentred);
            eStyle containedStyle = style;
            if (style == eStyle.AutoSizeLongerEdge)
            {
                // AutoSizeLongerEdge picks a style on each call: a wider-than-tall screen scales
                // the width, and any other screen scales the height.
                containedStyle = Screen.width > Screen.height ? eStyle.CalcWidthFromHeight : eStyle.CalcHeightFromWidth;
            }
            switch (containedStyle)
            {
                case eStyle.CalcWidthFromHeight:
                    // Standard leaves the master rect unchanged. For example, with width 1, height
                    // 1 and an aspect value of 1.5, CalcWidthFromHeight gives width 1.5.
                    masterRect.width *= Utils.ScreenAspectY() * masterRect.height;
                    break;
                case eStyle.CalcHeightFromWidth:
                    masterRect.height *= Utils.ScreenAspectX() * masterRect.width;
                    break;
            }
            
            rect = Utils.ConvertToContainedRect(rect, masterRect);
            return rect;
        }
        
        public static void DrawCentredRect(Rect rect, Color colour)
        {
            // Moves x and y from the centre to the minimum corner before the four edges are drawn.
            rect.x -= rect.width * 0.5f;
            rect.y -= rect.height * 0.5f;
            DebugManager.DrawLine2d(rect.x, rect.y, rect.x + rect.width, rect.y, colour, false);
            DebugManager.DrawLine2d(rect.x + rect.width, rect.y, rect.x + rect.width, rect.y + rect.height, colour, false);
            DebugManager.DrawLine2d(rect.x + rect.width, rect.y + rect.height, rect.x, rect.y + rect.height, colour, false);
            DebugManager.DrawLine2d(rect.x, rect.y + rect.height, rect.x, rect.y, colour, false);
        }

        public float GetFontSize(float scale)
        {
            // Scales with screen height: a default of 32, scale 1.5, screen height 768 and
            // reference 1024 give 32*1.5*768/1024 = 36.
            return defaultFontSize * scale * Screen.height / defaultScreenheight;
        }
    }
    
}
