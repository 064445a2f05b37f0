/*
 * Turns a scene transform into a per-frame IK request for one body part of the player or of a
 * referenced entity. Each Update checks that the game is ready, finds the entity and its biped IK
 * manager, and asks IsActive, which subclasses may override. If all of these pass, it posts its
 * own pose with weight 1 and its GameObject as owner. Keeping the same owner lets the manager ease
 * in once and then lock on. OnValidate renames the object to match the chosen part.
 */
using RootMotion.FinalIK;
using UnityEngine;
using brivatia;

namespace brivatia
{
    // may want to derive from this
    // if IKRequestType ownership changes then this needs an override of class it's attached to!
    // goal is to make Biped and non-Biped targets available for use.
    public class BipedIKTargetPointBase : MonoBehaviour
    {
        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        //
        // VARS
        //
        // Naming
        [Header("What part to apply IK to")]
        public BipedIKLerp.eIKPart part = BipedIKLerp.eIKPart.RightHand;

        //
        // Reference in cases of other entities
        [Header("If this is affecting someone other than the Player.")]
        public EntityReference entityReference = null;

        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        //
        // INIT
        //
        private void OnValidate()
        {
            // Leaves the object's name alone whenever the utility says it cannot be validated yet.
            if (!UnityUtils.CanValidateObjectNow(this.gameObject))
                return;

            // Takes the text after the last dot of the part's name, so RightHand gives the name
            // IKTarget_RightHand.
            string[] names = part.ToString().Split('.');
            string expectedName = string.Format("IKTarget_{0}", names[names.Length - 1].ToString());
            if (this.name != expectedName)
            {
                this.name = expectedName;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        //
        // UPDATE
        //
        //
        void Update()
        {
            // Posts the request every frame, which also sets the manager's setThisFrame flag so
            // that OnClear does not drop the weight.
            this.OnUpdate(Time.deltaTime);
        }

        // can override
        protected virtual bool IsActive()
        {
            // The base point is always active; subclasses add their own tests.
            return true;
        }

        //
        protected virtual void OnUpdate(float elapsed)
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            // Uses the referenced entity, or the player entity when no reference is set.
            var targetEntity = (EntityBase)this.entityReference ?? AppManagerSomerville.Helper_PlayerEntity;
            if (!targetEntity)
                return;

            if (!IsActive())
                return;

            var bipedIKManager = targetEntity.GetEntityComponent<EntityComponentIKManagerBiped>();
            // Nothing is requested when the entity has no biped IK component or that component has
            // no manager.
            BipedIKManager ikMan = bipedIKManager ? bipedIKManager.bipedIKManager : null;

            //
            if (ikMan)
            {
                // Passing this GameObject as owner on every frame keeps the manager's owner the
                // same, so its lock-on timer keeps running instead of restarting.
                ikMan.SetPositionalRotationalIK(this.part, 1f, this.transform, this.gameObject);
            }
        }
    }
}
