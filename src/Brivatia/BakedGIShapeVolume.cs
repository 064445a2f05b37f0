/*
 * Shape volume whose SVManagerType points it at BakedGIShapeVolumeManager.
 */
using System;
using Brivatia;

namespace brivatia
{
    public class BakedGIShapeVolume : ShapeVolume
    {
        protected override Type SVManagerType => typeof(BakedGIShapeVolumeManager);
    }
}
