/*
 * Builds the stalker's visual model when its owner entity initialises. It instantiates the
 * variant's model prefab under this transform, finds hook components inside the model, and hands
 * them to the brain and animator components on the owner. It also reparents noseAttachments onto
 * the nose hook and copies the variant's radius and eye level onto whichever surface snaker or
 * glue ball parts the owner has. The brain and animator components are required; the snaker and
 * glue ball parts are optional.
 */
using Brivatia;
using UnityEngine;
using UnityEngine.VFX;


namespace brivatia
{
    public class EntityComponentInitStalkerModel : EntityComponent
    {
        public StalkerVariant stalkerVariant;
        public LayerMask raycastMask;

        public Transform noseAttachments;

        public override void OnOwnerInitialised(EntityBase _owner) {
            base.OnOwnerInitialised(_owner);
            
            var modelRoot = Instantiate(stalkerVariant.modelPrefab, transform);
            var legs = modelRoot.GetComponentInChildren<StalkerLegs2>();
            // The legs' ground raycasts use this component's mask rather than the one stored in
            // the prefab.
            legs.raycastMask = raycastMask;

            // attach noseAttachments
            var nose = modelRoot.GetComponentInChildren<StalkerNoseHook>();
            // Snapped to the hook's origin and rotation so the attachments follow the nose.
            noseAttachments.parent = nose.gameObject.transform;
            noseAttachments.localPosition = Vector3.zero;
            noseAttachments.localRotation = Quaternion.identity;

            StalkerBeamHook beamHook = modelRoot.GetComponentInChildren<StalkerBeamHook>();
            var stalker = modelRoot.GetComponent<BaseStalker>();

            // initialize components
            var brain = _owner.GetEntityComponent<EntityComponentAIStalkerBrain>();
            brain.stalkerComponent = stalker;
            brain.beamVisualsParent = beamHook.gameObject;
            brain.beamMeshGenerators = beamHook.gameObject.GetComponentsInChildren<BeamMeshGenerator>();

            var animator = _owner.GetEntityComponent<EntityComponentStalkerAnimator>();
            animator.animator = modelRoot.GetComponent<Animator>();
            animator.stalker = stalker;
            // Uses the model root's x scale as a uniform factor: a model scaled by 2 doubles the
            // animator's attack and turn distances.
            animator.distanceScale = modelRoot.transform.localScale.x;

            var snaker = _owner.GetComponentInChildren<SurfaceSnaker>();
            if (snaker)
            {
                // The snaker and the glue ball both take the same snakerRadius.
                snaker.radius = stalkerVariant.snakerRadius;
            }
            var snakerMover = _owner.GetEntityComponent<EntityComponentSurfaceSnakerMover>();
            if (snakerMover)
            {
                snakerMover.eyeLevel = stalkerVariant.eyeLevel;
            }
            
            var glueBall = _owner.GetComponentInChildren<GlueBall>();
            if (glueBall)
            {
                glueBall.radius = stalkerVariant.snakerRadius;
            }
            var glueBallMover = _owner.GetEntityComponent<EntityComponentGlueBallMover>();
            if (glueBallMover)
            {
                glueBallMover.eyeLevel = stalkerVariant.eyeLevel;
            }
        }
    }
}
