/*
 * Each frame, sets its RectTransform to one cell of a UILayoutItemGrid. The base class first
 * updates the on amount, then the cell rect is offset by the inverse of the eased amount and
 * converted to screen pixels. The result is made relative to the screen centre for
 * anchoredPosition.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    [ExecuteInEditMode]
    public class UIItemInGrid : UIItemBase
    {
        public UILayoutItemGrid grid;
        public Color debugColor = Color.white;

        public int gridX;
        public int gridY;

        protected override void DoUpdate(float elapsed)
        {
            base.DoUpdate(elapsed);
            if (grid)
            {               
                SetUIFromCentredRect(transform as RectTransform);
            }
        }

        void SetUIFromCentredRect(RectTransform drivenTransform)
        {
            if (drivenTransform)
            {
                var rect = grid.CalcRect(gridX, gridY);
                float anim = GetAnimOn();
                // Without sliding, any partial value snaps to 0, so the item stays fully offset
                // until the amount reaches exactly 1.
                if (!UnityMenuManager.UseSlidingAnimation)
                {
                    if (anim < 1)
                    {
                        anim = 0;
                    }
                    else
                    {
                        anim = 1;
                    }
                }
                // Adds one unit of layout space when anim is 0 and nothing at 1; for example, anim
                // 0.25 adds 0.75.
                rect.y += 1f * (1f - anim);
                rect = Utils.ConvertToScreenRect(rect);

                rect.x -= Screen.width*0.5f;
                rect.y -= Screen.height*0.5f;

                drivenTransform.anchoredPosition = new Vector2(rect.x, rect.y);
                drivenTransform.sizeDelta = new Vector2(rect.width, rect.height);
            }
            
        }
    }
}
