using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia {
    // material swap visuals while inside a zone with the given tag
    public class MaterialRemapperZone : MaterialRemapper {
        public string remapWhenInZoneTag = "player_visually_obscured";

        public override void OnUpdate( float elapsed ) {
            // Recomputed each update from the zone test at this object's position.
            wantedRemapped = ShapeManager.IsInside(remapWhenInZoneTag, transform.position);

            base.OnUpdate( elapsed );
        }
    }
}
