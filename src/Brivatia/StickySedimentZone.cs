/*
 * Registers itself with the sediment zone manager, first passing its own type to the debug manager
 * on each register or unregister.
 */
using UnityEngine;

namespace brivatia
{
    public class StickySedimentZone : RegisteredObject
    {
        [SerializeField]
        private ZoneBase zone = default(ZoneBase);

        public override bool DoRegister(bool register)
        {
            DebugManager.PostDeprecatedScriptDialog(GetType());
            return SedimentZoneManager.Register(this, register);
        }

        public void CheckZone(EntityComponentSedimentCoat target, Vector3 bottomPoint, Vector3 topPoint)
        {
        }

    }
}
