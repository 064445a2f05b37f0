using System.Collections.Generic;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Every enabled sediment web: light cast here reaches the webs inside its cone, and the fill at
    /// a point is read back from the webs around it.
    /// </summary>
    public static class SedimentWebSystem
    {
        private static readonly List<SedimentWeb> webs = new List<SedimentWeb>();

        /// <summary>
        /// Lights, for one frame's worth of Time.deltaTime, each web that comes within range and
        /// whose nearest side lies inside the cone (coneAngle is its full angle in degrees).
        /// </summary>
        public static void CastSpotlightOnWeb(Vector3 position, Vector3 direction, float range, float coneAngle, SedimentWeb.Action action)
        {
            if (action == SedimentWeb.Action.None)
            {
                return;
            }
            var forward = direction.sqrMagnitude > 0f ? direction.normalized : Vector3.forward;
            var halfAngle = Mathf.Min(coneAngle, 360f) * 0.5f;
            var deltaTime = Time.deltaTime;
            for (int i = webs.Count - 1; i >= 0; i--)
            {
                var web = webs[i];
                if (!web)
                {
                    continue;
                }
                var toWeb = web.transform.position - position;
                var distance = toWeb.magnitude;
                if (distance - web.radius > range)
                {
                    continue;
                }
                // The web's radius widens the cone by the angle it covers at that distance.
                var angle = distance > 0f ? Vector3.Angle(forward, toWeb) : 0f;
                var angularRadius = distance > web.radius ? Mathf.Asin(web.radius / distance) * Mathf.Rad2Deg : 180f;
                if (angle - angularRadius > halfAngle)
                {
                    continue;
                }
                web.ApplyLight(action, deltaTime);
            }
        }

        /// <summary>
        /// The largest fill of the webs whose sphere holds the position; 0 away from any web.
        /// </summary>
        public static float QueryWebFill(Vector3 position)
        {
            var fill = 0f;
            for (int i = 0; i < webs.Count; i++)
            {
                var web = webs[i];
                if (web && (web.transform.position - position).sqrMagnitude <= web.radius * web.radius)
                {
                    fill = Mathf.Max(fill, web.fill);
                }
            }
            return fill;
        }

        internal static void Register(SedimentWeb web, bool register)
        {
            if (register)
            {
                if (!webs.Contains(web))
                {
                    webs.Add(web);
                }
            }
            else
            {
                webs.Remove(web);
            }
        }
    }
}
