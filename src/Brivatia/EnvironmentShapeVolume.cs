/*
 * Shape volume tied to EnvironmentShapeVolumeManager, plus helpers that convert between a color
 * and a channel index.
 */
using System;
using UnityEngine;
using Brivatia;

namespace brivatia
{
    public class EnvironmentShapeVolume : ShapeVolume
    {
        protected override Type SVManagerType => typeof(EnvironmentShapeVolumeManager);

        /// <summary>
        /// Returns the index of the largest channel, checked in r, g, b, a order so ties go to the
        /// earlier channel: (0.2, 0.7, 0.7, 0.1) gives 1.
        /// </summary>
        public static int ColorValueToInt(Color col)
        {
            float maxValue = Mathf.Max(col.r, Mathf.Max(col.g, Mathf.Max(col.b, col.a)));

            if (maxValue == col.r) { return 0; }
            if (maxValue == col.g) { return 1; }
            if (maxValue == col.b) { return 2; }
            if (maxValue == col.a) { return 3; }

            return 0;
        }

        /// <summary>
        /// Alpha stays 1 throughout, so 0 gives (1, 0, 0, 1) and an index outside 0 to 3 gives (0,
        /// 0, 0, 1).
        /// </summary>
        public static Color IntToColorValue(int i)
        {
            var c = new Color(0,0,0,1);
            switch (i)
            {
                case 0: { c.r = 1f; break; }
                case 1: { c.g = 1f; break; }
                case 2: { c.b = 1f; break; }
                case 3: { c.a = 1f; break; }
            }
            return c;
        }
    }
}
