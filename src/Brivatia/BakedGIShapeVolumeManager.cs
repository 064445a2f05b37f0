/*
 * Specializes the shape volume manager base for baked GI volumes. It supplies a static singleton
 * slot, static registered and visible lists, and four global shader array names prefixed
 * _GLOBAL_BakedGI_SV_. When enabled it runs the base setup first, then registers each
 * BakedGIShapeVolume found on active objects in the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivatia;

namespace brivatia
{
    public class BakedGIShapeVolumeManager : ShapeVolumeManager
    {
        public static BakedGIShapeVolumeManager instance;
        protected override ShapeVolumeManager SVInstance
        {
            get { return instance; }
            set { instance = (BakedGIShapeVolumeManager)value; }
        }

        /// <summary>
        /// Static, so every instance of this manager shares one registered list and one visible
        /// list.
        /// </summary>
        [HideInInspector] public static List<ShapeVolume> registeredGIVolumes = new List<ShapeVolume>();
        [HideInInspector] public static List<ShapeVolume> visibleGIVolumes = new List<ShapeVolume>();
        protected override List<ShapeVolume> RegisteredVolumes => registeredGIVolumes;
        protected override List<ShapeVolume> VisibleVolumes { get => visibleGIVolumes; set => visibleGIVolumes = value; }
        protected override string VolumeTypeArrayName => "_GLOBAL_BakedGI_SV_Types";
        protected override string VolumeDataArrayName => "_GLOBAL_BakedGI_SV_Data";
        protected override string VolumeValueArrayName => "_GLOBAL_BakedGI_SV_Values";
        protected override string VolumeTransformArrayName => "_GLOBAL_BakedGI_SV_Transforms";

        [ContextMenu("DEBUG")]
        public void DebugManager()
        {
            foreach (ShapeVolume sv in registeredGIVolumes) { Debug.Log(sv.name); }
        }


        protected override void OnEnable()
        {
            base.OnEnable();
            // The false argument excludes inactive objects, so their volumes are not registered
            // here.
            var sceneBakedGIShapeVolumes = FindObjectsOfType<BakedGIShapeVolume>(false);
            foreach (var sv in sceneBakedGIShapeVolumes) { RegisterVolume(sv); }
        }
    }
}
