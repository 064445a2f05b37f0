/*
 * Every update publishes the owner's world position and sphereMaskRadius as one global shader
 * vector, with xyz as position and w as radius.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentGlobalShaderProperties : EntityComponent
    {
        public float sphereMaskRadius = 1f;
        
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            
            Shader.SetGlobalVector("_GLOBAL_CharacterSphereMask", new Vector4(owner.transform.position.x, owner.transform.position.y, owner.transform.position.z, sphereMaskRadius));
        }
    }
}
