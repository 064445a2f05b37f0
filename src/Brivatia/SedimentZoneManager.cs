/*
 * Keeps process-wide lists of sticky and anti sediment zones and passes coat checks on to them.
 * Zones add or remove themselves through the static Register overloads, which forward to a single
 * instance created lazily. CheckZones hands the same target and pair of points to every registered
 * zone, sticky ones first and then anti ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class SedimentZoneManager
    {
        private List<StickySedimentZone> stickySedimentZones = new List<StickySedimentZone>();

        private List<AntiSedimentZone> antiSedimentZones = new List<AntiSedimentZone>();

        /// <summary>
        /// Created on first access to Instance and then held in this static field, so every caller
        /// shares the same lists.
        /// </summary>
        private static SedimentZoneManager instance;
        public static SedimentZoneManager Instance
        {
            get
            {
                return instance ?? (instance = new SedimentZoneManager());
            }
        }

        public static bool Register(StickySedimentZone stickyZone, bool register)
        {
            return Instance._Register(stickyZone, register);
        }

        public static bool Register(AntiSedimentZone antiZone, bool register)
        {
            return Instance._Register(antiZone, register);
        }

        /// <summary>
        /// Registering returns true only when the zone was not already listed, so a zone appears at
        /// most once. Unregistering returns whether the zone was found and removed. The anti-zone
        /// overload below follows the same rules.
        /// </summary>
        bool _Register(StickySedimentZone stickyZone, bool register)
        {
            if (register)
            {
                if (!stickySedimentZones.Contains(stickyZone))
                {
                    stickySedimentZones.Add(stickyZone);
                    return true;
                }
                return false;
            }
            else
            {
                return stickySedimentZones.Remove(stickyZone);
            }
        }

        bool _Register(AntiSedimentZone antiZone, bool register)
        {
            if (register)
            {
                if (!antiSedimentZones.Contains(antiZone))
                {
                    antiSedimentZones.Add(antiZone);
                    return true;
                }
                return false;
            }
            else
            {
                return antiSedimentZones.Remove(antiZone);
            }
        }

        public static void CheckZones(EntityComponentSedimentCoat target, Vector3 bottomPoint, Vector3 topPoint)
        {
            Instance._CheckZones(target, bottomPoint, topPoint);
        }

        /// <summary>
        /// Both lists are walked in registration order, and the points are passed on unchanged.
        /// </summary>
        void _CheckZones(EntityComponentSedimentCoat target, Vector3 bottomPoint, Vector3 topPoint)
        {
            foreach (var z in stickySedimentZones)
            {
                z.CheckZone(target, bottomPoint, topPoint);
            }

            foreach (var z in antiSedimentZones)
            {
                z.CheckZone(target, bottomPoint, topPoint);
            }
        }


    }
}
