/*
 * Editor mannequin for authoring IK poses on a demo character. It reads the pose list and pose
 * parent from an attached IKToolPreviewable. DoEditorLiveUpdate resets the character's IK parts,
 * applies the selected pose, moves the character to the edited prefab, and for carryable items
 * derives the carry rotation and aim direction for the chosen carry or throw mode before running
 * the solver. SetIKPreviewable moves the carry item's children to the IK solver point the carry
 * names and saves their old transforms, which OnDestroy writes back. A toggle list of parts
 * decides which targets get gizmos.
 */
using System.Collections.Generic;
using UnityEngine;

using RootMotion.FinalIK;

namespace brivatia
{
#region CharacterPoseMannequin
    [ExecuteAlways]
    public class IKPoseMannequinTool : MonoBehaviour
    {
        #region Variables
        public IKPoseMannequinToolParent parent;
        [Header("Animating character to demo poses onto")]
        public GameObject demoCharacter = null;
        /// <summary>
        /// The index wraps by the number of poses, so index 5 with 3 poses selects pose 2; with no
        /// previewable or an empty list the getter returns null and the setter does nothing.
        /// </summary>
        public IKPoseBase EditingPosePrefab
        {
            get
            {
                if (iKToolPreviewable && iKToolPreviewable.editingPosePrefabs.Length > 0)
                {
                    return iKToolPreviewable.editingPosePrefabs[poseIndex % iKToolPreviewable.editingPosePrefabs.Length];
                }
                return null;
            }
            set
            {
                if (iKToolPreviewable && iKToolPreviewable.editingPosePrefabs.Length > 0)
                {
                    iKToolPreviewable.editingPosePrefabs[poseIndex % iKToolPreviewable.editingPosePrefabs.Length] = value;
                }
            }
        }

        public Transform PoseParentTransform
        {
            get
            {
                if (iKToolPreviewable)
                {
                    return iKToolPreviewable.poseParentTransform;
                }
                return null;
            }
        }
        [Header("Animation to set on character")]
        public string baseAnimationName = "OnFoot Idle";
        [Header("Animation Speed Multiplier")]
        [Range(0 , 4)]
        public float animationPlaySpeed = 1;
        [Header("When Animation Speed is Zero we can set the time here")]
        [Range(0, 10)]
        public float baseAnimationTime = 0; 
        [Header("Blend weight of IK to apply on top of animation")]
        [Range(0, 1)]
        public float debugBlendWeight = 1.0f;
        public bool editDemoCharacterRoot { get; set; } = false;
        public bool editCarryableOffset { get; set; } = false;
        public int poseIndex = 0;

        [Header("Set poses to edit in here")]
        public IKToolPreviewable iKToolPreviewable;

        [Range(-360, 360)]
        public float rotateTargetAngle = 0;
        [Header("To test how rotations/transforms on target look use this")]
        public Vector3 rotateTargetOnAxis = Vector3.forward;
        [Range(-4, 4)]
        public float heightDelta = 0; 

        /// <summary>
        /// Parts toggled on for editing; OnDrawGizmosSelected draws gizmos only for these.
        /// </summary>
        List<BipedIKLerp.eIKPart> prefabItemsActive = new List<BipedIKLerp.eIKPart>();
        [Header("Ensure there are enough GameObjects to use for live editing max Ik parts")]
        public Transform[] sceneTransformsForLiveEditing;

        public IKPoseBase debugSelected { get; set; } = null;

        public CarryEdit carryEditMode = CarryEdit.Carrying;
        public enum CarryEdit
        {
            Carrying,
            AimingForward,
            AimingUp,
            AimingDown,
            ThrowingForward,
            ThrowingUp,
            ThrowingDown
        }
         
        public Vector3 carryBonePos;
        /// <summary>
        /// Set by live update to the carry rotation combined with the aim or throw rotation of the
        /// current edit mode.
        /// </summary>
        public Quaternion carryBoneRot;
        /// <summary>
        /// World direction of the throw for the current edit mode, set by live update when the
        /// carry item is throwable.
        /// </summary>
        public Vector3 aimDir;
        float currentAnimationTime = 0;
        static float lastTime;
        bool updateSetup;
        float timer;

        /// <summary>
        /// World transforms of the carry item's children, saved in child order by SetIKPreviewable
        /// and consumed by OnDestroy.
        /// </summary>
        List<Vector3> carryChildrenPosition = new List<Vector3>();
        List<Quaternion> carryChildrenRotation = new List<Quaternion>();
        #endregion
        #region Override Functions
        void OnDestroy()
        {
            if (PoseParentTransform)
            {
                PoseParentTransform.localPosition = Vector3.zero;
                PoseParentTransform.localRotation = Quaternion.identity;
            }
            if (iKToolPreviewable)
            {
                CharacterItemInteractionSimpleCarry carry = iKToolPreviewable.GetComponent<CharacterItemInteractionSimpleCarry>();
                if (carry)
                {
                    foreach (Transform child in carry.transform)
                    {
                        // Restores from the front of the saved lists in the same child order,
                        // skipping mannequin parents just as the save did; once the lists run out,
                        // any further children keep where they are.
                        if (carryChildrenPosition.Count <= 0)
                        {
                            break;
                        }
                        if (child.GetComponent<IKPoseMannequinToolParent>())
                        {
                            continue;
                        }

                        child.position = carryChildrenPosition[0];
                        child.rotation = carryChildrenRotation[0];

                        carryChildrenPosition.RemoveAt(0);
                        carryChildrenRotation.RemoveAt(0);
                        
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the previewable and saves each non-mannequin child of its carry item before
        /// moving it to the solver point plus TargetCarryOffset, with TargetCarryRotation applied
        /// on top of the child's rotation. demoCharacter must be set whenever the carry item has
        /// such children.
        /// </summary>
        public void SetIKPreviewable(IKToolPreviewable previewable)
        {
            iKToolPreviewable = previewable;
            CharacterItemInteractionSimpleCarry carry = iKToolPreviewable.GetComponent<CharacterItemInteractionSimpleCarry>();
            if (carry)
            {
                carryChildrenPosition = new List<Vector3>();
                carryChildrenRotation = new List<Quaternion>();
                foreach (Transform child in carry.transform)
                {
                    if (child.GetComponent<IKPoseMannequinToolParent>())
                    {
                        continue;
                    }

                    carryChildrenPosition.Add(child.position);
                    carryChildrenRotation.Add(child.rotation);
                    var ik = demoCharacter.GetComponentInChildren<FullBodyBipedIK>();
                    var ikSolver = BipedIKLerp.HelperGetIKSolver(ik, carry.optionalPositionRelativeToBone);
                    child.position = ikSolver.position + carry.TargetCarryOffset;
                    child.rotation = carry.TargetCarryRotation * child.rotation;
                }
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Falls back to this object's own transform when there is no pose parent.
        /// </summary>
        public virtual Transform IKPartParentTransform
        {
            get
            {
                if (!PoseParentTransform)
                {
                    return transform;
                }
                return PoseParentTransform;
            }
        }
        public bool IsEditingPart(BipedIKLerp.eIKPart part)
        {
            return prefabItemsActive.Contains(part);
        }
        public void ToggleEditingPartActive(BipedIKLerp.eIKPart part )
        {
            if (prefabItemsActive.Contains(part))
            {
                prefabItemsActive.Remove(part);
            }
            else
            {
                prefabItemsActive.Add(part);
            }
        }
        #endregion

        #region Private Functions
        void Update()
        {
        }
        public void SetAnimationFrame(Animator animator, string animationName, int layer, float normalizedTime)
        {
            if (animator != null)
            {
                animator.speed = 0;
                // Unlike the base pose helper, speed is zeroed before Play; the manual Update
                // still applies the chosen frame at once.
                animator.Play(animationName, layer, normalizedTime); 
                animator.Update(Time.deltaTime);
            }
        } 
        #endregion

        #region Virtual Functions

        /// <summary>
        /// A prefab being edited takes priority over debugSelected.
        /// </summary>
        IKPoseBase CurrentSelectedPose => (EditingPosePrefab ? EditingPosePrefab : debugSelected);
        public virtual void OnUpdate()
        {

        }

        public virtual void DoEditorLiveUpdate(float elapsed, FullBodyBipedIK fullBodyBipedIK)
        {
            if (fullBodyBipedIK)
            {
                // Each part index from 0 to 10 is set with no target and zero weights before the
                // selected pose is applied.
                for (int i = 0; i < 11; ++i)
                {
                    BipedIKLerp.HelperSetIKSolver(fullBodyBipedIK, null, (BipedIKLerp.eIKPart)i, 0f, 0f);
                }

                if (CurrentSelectedPose)
                { 
                    // The pose is anchored at this tool's transform unless a pose parent exists.
                    Vector3 pos = base.transform.position;
                    Quaternion rot = base.transform.rotation;
                    if (PoseParentTransform)
                    {
                        pos = PoseParentTransform.position;
                        rot = PoseParentTransform.rotation;
                    }

                    CurrentSelectedPose.SetDataEditor(
                        sceneTransformsForLiveEditing, 
                        pos, 
                        rot, 
                        fullBodyBipedIK, 
                        debugBlendWeight);
                }

                 
                if (EditingPosePrefab)
                {
                    demoCharacter.transform.position = EditingPosePrefab.transform.position;
                    demoCharacter.transform.rotation = EditingPosePrefab.transform.rotation;
                } 
                  

                CharacterItemInteractionSimpleCarry carry = iKToolPreviewable ? iKToolPreviewable.GetComponent<CharacterItemInteractionSimpleCarry>() : null;
                if (carry)
                {
                    // hand carry offset
                    Vector3 carryPosition = carry.TargetCarryOffset;
                    carryBoneRot = carry.TargetCarryRotation;
                     
                    if (carry.throwable)
                    {
                        // adjust aim according to editor mode
                        InteractionDataThrowable.eAimDirection aimDirectionEdit = InteractionDataThrowable.eAimDirection.None;
                        // Default throw angle, replaced by the up or down 2D angles in those throw
                        // modes.
                        float angle = carry.throwable.defaultThrowAngle;
                        switch (carryEditMode)
                        {
                            case CarryEdit.AimingForward:
                            case CarryEdit.ThrowingForward:
                                aimDirectionEdit = InteractionDataThrowable.eAimDirection.Forward;
                                break;
                            case CarryEdit.AimingUp:
                            case CarryEdit.ThrowingUp:
                                aimDirectionEdit = InteractionDataThrowable.eAimDirection.Up;
                                break;
                            case CarryEdit.AimingDown:
                            case CarryEdit.ThrowingDown:
                                aimDirectionEdit = InteractionDataThrowable.eAimDirection.Down;
                                break;
                        }

                        // Carrying leaves the direction None, so the head is turned only in aim
                        // and throw modes, along the item's local throw direction carried into
                        // world space by the character's rotation.
                        if (aimDirectionEdit != InteractionDataThrowable.eAimDirection.None)
                        {
                            fullBodyBipedIK.references.head.LookAt(fullBodyBipedIK.references.head.position + demoCharacter.transform.rotation * carry.throwable.GetLocalThrowDirection(aimDirectionEdit));
                        }

                        // Aim modes add the aim offset and rotation only where the throwable
                        // enables them; throw modes add their fixed offset and rotation; Carrying
                        // adds nothing.
                        switch (carryEditMode)
                        {
                            case CarryEdit.AimingForward:
                            case CarryEdit.AimingUp:
                            case CarryEdit.AimingDown:
                                if (carry.throwable.updateArmPositionWithAim)
                                {
                                    carryPosition += carry.throwable.GetAimOffset(aimDirectionEdit);
                                }
                                if (carry.throwable.updateArmRotationWithAim)
                                {
                                    carryBoneRot = carryBoneRot * carry.throwable.GetAimRotation(aimDirectionEdit);
                                }
                                break;

                            case CarryEdit.ThrowingForward:
                                carryPosition += carry.throwable.offsetThrowingForward;
                                carryBoneRot = carryBoneRot * carry.throwable.rotationThrowingForward;
                                break;
                            case CarryEdit.ThrowingUp:
                                carryPosition += carry.throwable.offsetThrowingUp;
                                carryBoneRot = carryBoneRot * carry.throwable.rotationThrowingUp;
                                angle = carry.throwable.upwardThrowAngle2D;
                                break;
                            case CarryEdit.ThrowingDown:
                                carryPosition += carry.throwable.offsetThrowingDown;
                                carryBoneRot = carryBoneRot * carry.throwable.rotationThrowingDown;
                                angle = carry.throwable.downwardThrowAngle2D;
                                break;
                        }

                        // Tilts forward about the right axis by the negated angle, so a positive
                        // angle points upward (90 gives straight up), then turns it into world
                        // space with the character.
                        aimDir = demoCharacter.transform.rotation * (Quaternion.AngleAxis(-angle, Vector3.right) * Vector3.forward);
                    }

                    // Inverse transform applied onto the character, so rotate bipedIK also to make the character right-handed into thrown item
                    demoCharacter.transform.localPosition = Vector3.zero;
                    if (!EditingPosePrefab)
                    {
                        demoCharacter.transform.localRotation = Quaternion.identity;
                    }
                    // Pre-multiplying applies the inverse in world space; because the rotation was
                    // just set from the prefab or reset to identity, it does not pile up across
                    // calls.
                    demoCharacter.transform.rotation = Quaternion.Inverse(carry.TargetCarryRotation) * demoCharacter.transform.rotation;
                }

                // Runs the solver once with the values set above so the edit shows right away.
                fullBodyBipedIK.solver.Update();

            }
        }

        void OnDrawGizmosSelected()
        {
            if (EditingPosePrefab)
            {
                // Scene poses use their targets' world transforms, while prefab poses are placed
                // relative to IKPartParentTransform.
                var isInSceneFile = UnityUtils.IsObjectInScene(EditingPosePrefab.gameObject);
                
                // Searches children directly, so an explicit poseTargets list on the pose is not
                // consulted here.
                IKPoseTarget[] comps = EditingPosePrefab.GetComponentsInChildren<IKPoseTarget>();
                foreach (var item in comps)
                {
                    if (item)
                    {
                        if (IsEditingPart(item.part))
                        {
                            Vector3 position;
                            Quaternion rotation;
                            if (isInSceneFile)
                            {
                                position = item.transform.position;
                                rotation = item.transform.rotation;
                            }
                            else
                            {
                                Utils.CalcTransform(IKPartParentTransform, item, out position, out rotation);
                            }
                            var gizmo = GlobalEditorSettings.FindIKEditorInfo(item.part);
                            if (gizmo != null)
                            {
                                gizmo.drawing.OnDraw(position, rotation, 1, 1);
                            }
                        }
                    }
                }

            }
        }
        #endregion
    } 
#endregion
} // namespace brivatia
