/*
 * Describes one rectangle by centre position and size, by default the middle half-width,
 * quarter-height region. CalcRect maps it through the master layout when one exists, CalcPixelRect
 * converts it to screen pixels, and debug drawing outlines it in green.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    public class UILayoutItemRect : UILayoutItem
    {
        public Vector2 position = new Vector2(0.5f, 0.5f);
        public Vector2 size = new Vector2(0.5f, 0.25f);

        public virtual Rect CalcRect()
        {
            Rect rect = new Rect(position, size);
            if (layout)
            {
                rect = layout.ConvertToContainedCentredRect(rect);
            }
            return rect;
        }

        public virtual Rect CalcPixelRect()
        {
            return Utils.ConvertToScreenRect(CalcRect());
        }

        public override void OnDrawDebug()
        {
            UIMasterLayout.DrawCentredRect(CalcRect(), Color.green);
        }
    }
    
}
