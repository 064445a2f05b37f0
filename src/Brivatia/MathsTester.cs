/*
 * Runs in the editor too, drawing debug shapes that compare the direction from this object to
 * itemA with a point on a circle of the given radius around it, set by angleA, and writes their
 * angle and a blend weight into debugOut.
 */
using UnityEngine;

namespace brivatia {
    [ExecuteInEditMode]
    public class MathsTester : MonoBehaviour {
        public bool isActive;

        public GameObject itemA;

        public float radius = 1.0f;
        [Range( 0f, 360f )]
        public float angleA;
        public float lerpAngle = 45.0f;

        public string debugOut;
        public bool showError;

        void OnUpdate( float elapsed ) {
            if(itemA) {
                Vector3 origin = transform.position;
                
                Vector3 targetPos = itemA.transform.position;
                
                // gun aim flat
                Vector3 dirAB = targetPos - origin;
                // Dropping z leaves the target direction in the XY plane, the plane that the
                // circle and the edge point lie in.
                Vector3 flatDirAB = new Vector3( dirAB.x, dirAB.y, 0);

                // mover - flat
                Vector3 dirEdgePoint = Vector3.up * radius;
                // Rotates straight up by angleA degrees around Z; for example, 90 turns (0,
                // radius, 0) into (-radius, 0, 0).
                dirEdgePoint = Quaternion.AngleAxis( angleA, Vector3.forward ) * dirEdgePoint;
                Vector3 flatDirEdgePoint = new Vector3( dirEdgePoint.x, dirEdgePoint.y, 0);
                
                DebugManager.DrawArrow( origin, targetPos, Color.red, 0f, true, false );
                DebugManager.DrawStar( Vector3.forward, targetPos, 0.1f, 0.05f, 10, Color.red, 0f, true );
                
                DebugManager.DrawCircle( Vector3.forward, origin, radius, 16, Color.white, 0.2f, true, false );
                
                // matches flat direction
                DebugManager.DrawCross( transform.position, 0.10f, Color.green );
                
                DebugManager.DrawArrow( transform.position, origin + dirEdgePoint, Color.yellow, 0f, true, false );

                // Calc difference
                float angleC = Vector3.Angle( flatDirEdgePoint.normalized, flatDirAB);
                float blend = 0;

                // blend is 1 when the edge point faces the target exactly and falls linearly to 0
                // at lerpAngle; for example, lerpAngle 45 and angleC 15 give 0.667. At or past
                // lerpAngle it stays 0 and no green arrow is drawn.
                if (angleC < lerpAngle) {
                    blend = 1.0f - (angleC / lerpAngle);

                    // The target's height difference is scaled as if its flat distance were shrunk
                    // to radius: radius 1, flat distance 4 and z 2 give dz 0.5, and with blend
                    // 0.667 the green arrow's z is about 0.33.
                    float scale = radius / flatDirAB.magnitude;
                    float dz = dirAB.z * scale;

                    // z depends on a single projection
                    Vector3 dirBlend = new Vector3(dirEdgePoint.x, dirEdgePoint.y, dz * blend);
                    
                    DebugManager.DrawArrow( origin, origin + dirBlend, Color.green, 0f, true, false );
                    
                }

                debugOut = string.Format("{0} blend = {1}", angleC, blend );
            }

        }
    }
}
