/*
 * Adds uniform scaling of the scale transform to the solidity toggle; for example, size 0.5 gives
 * (0.5, 0.5, 0.5).
 */
using UnityEngine;

namespace brivatia
{
    public class SedimentCoatVisualScaled : SedimentCoatVisualBase
    {
        public Transform    scale;

        public override void SetDetails(bool isSolid, float size)
        {
            base.SetDetails(isSolid, size);

            scale.localScale = new Vector3(size, size, size);
        }
    }
}
