/*
 * Keeps one lazily created registry of blue-power targets, each stored with its bounding zone in
 * two parallel lists. Register adds or removes a target and zone pair, and GetConnectedTargets
 * returns the targets whose zones overlap a given zone.
 */
using System.Collections.Generic;

using UnityEngine;

namespace brivatia {
    public class BluePowerTargetManager {
        private static BluePowerTargetManager instance;

        public static BluePowerTargetManager Instance {
            get {
                if(instance == null) {
                    instance = new BluePowerTargetManager();
                }

                return instance;
            }
        }

        List<ZoneBase> boundingZones = new List<ZoneBase>();
        List<IBluePowerTarget> activeItems = new List<IBluePowerTarget>();
        int length = 0;

        /// <summary>
        /// Registering an item that is already listed is ignored. Unregistering an item that is not
        /// listed changes nothing. The length field counts the stored pairs.
        /// </summary>
        void _Register (IBluePowerTarget item, ZoneBase boundingZone, bool register) {
            if(register) {
                if(!activeItems.Contains(item)) {
                    activeItems.Add(item);
                    boundingZones.Add(boundingZone);
                    ++length;
                }
            } else {
                if(activeItems.Remove(item)) {
                    boundingZones.Remove(boundingZone);
                    --length;
                }
            }
        }

        public static void Register (IBluePowerTarget item, ZoneBase boundingZone, bool register) {
            Instance._Register(item, boundingZone, register);
        }

        IBluePowerTarget[] _GetConnectedTargets(ZoneBase zone) {
            List<IBluePowerTarget> res = new List<IBluePowerTarget>();

            for(int i = 0; i < length; ++i) {
                // Skipping the identical zone stops a caller's own entry from matching itself. For
                // example, a query with zone A returns targets registered with zones B and C that
                // overlap A, but not the target registered with A.
                if(boundingZones[i] != zone && boundingZones[i].Overlaps(zone)) {
                    res.Add(activeItems[i]);
                }
            }

            return res.ToArray();
        }

        public static IBluePowerTarget[] GetConnectedTargets(ZoneBase zone) {
            return Instance._GetConnectedTargets(zone);
        }
    }
}
