/*
 * Splits the rect of baseRect into a gridWidth by gridHeight grid and returns the centred rect of
 * one cell by column and row. Optional fractional margins shrink each cell around its centre, and
 * debug drawing outlines every cell in blue.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    public class UILayoutItemGrid : UILayoutItem
    {
        [Header("Overall grid size")]
        public UILayoutItemRect baseRect;

        [Header("Grid Size")]
        public int gridWidth = 4;
        public int gridHeight = 4;

        [Header("Cell Margins")]
        public float marginVertical;
        public float marginHorizontal;
        
        public virtual Rect CalcRect(int x, int y)
        {
            if (!baseRect)
            {
                // With no base rect, every cell is a zero-sized rect at the origin.
                return new Rect(0, 0, 0, 0);
            }
            var rect = baseRect.CalcRect();
            rect = Utils.ConvertFromCentredRect(rect);
            rect = Utils.ConvertToGridRect(rect, gridWidth, gridHeight, x, y);
            rect = Utils.ConvertToCentredRect(rect);
            if (marginVertical != 0)
            {
                // A margin of 0.1 keeps 90% of the cell height; since x and y hold the centre, the
                // cell shrinks evenly on both sides.
                rect.height *= (1f - marginVertical);
            }

            if (marginHorizontal != 0)
            {
                rect.width *= (1f - marginHorizontal);
            }
            return rect;
        }

        public override void OnDrawDebug()
        {
            for(int y = 0; y < gridHeight; y++)
            {
                for (int x = 0; x < gridWidth; x++)
                    UIMasterLayout.DrawCentredRect(CalcRect(x, y), Color.blue);
            }
        }
    }
    
}
