using UnityEngine;
using UnityEngine.Animations;

namespace brivatia
{
    [AddComponentMenu("brivatia/Animation")]

    public class EntityCarryableAnimatorHook : AnimatorHook
    {
        public EntityComponentAttachEntity carryableComponent;

        public override void OnAnimatorHookMove()
        {
            base.OnAnimatorHookMove();

            // pass to derives (e.g. for gizmos need to be informed if custom behaviour reqired)
            if ( carryableComponent )
            {
                carryableComponent.OnAnimatorHookMove();
            }
        }

    }
}
