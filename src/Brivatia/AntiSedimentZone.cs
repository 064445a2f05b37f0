using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// A region where things near this cannot get sediment
    /// </summary>
    public class AntiSedimentZone : RegisteredObject
    {
        public ZoneBase zone;

        /// <summary>
        /// Do the act of register this
        /// </summary>
        /// <returns><c>true</c>, if register was successfull, <c>false</c> otherwise.</returns>
        /// <param name="register">If set to <c>true</c> register.</param>
        public override bool DoRegister(bool register)
        {
            return SedimentZoneManager.Register(this, register);
        }


        /// <summary>
        /// This no longer tests the target. It only posts a deprecated-script dialog.
        /// </summary>
        public void CheckZone(EntityComponentSedimentCoat target, Vector3 bottomPoint, Vector3 topPoint)
        {
            DebugManager.PostDeprecatedScriptDialog(this.GetType());
        }
    }
}
