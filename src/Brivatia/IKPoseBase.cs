/*
 * Defines IK poses as sets of IKPoseTarget transforms, each naming a body part, and pushes them
 * into a BipedIKManager. IKPoseBase holds the shared settings, target lookup, editor helpers and a
 * helper that moves a user toward a root, leaving SetData and the editor hooks empty.
 * IKPoseFullBody overrides SetData to turn each target into a world position, rotation and weight
 * for the manager. Prefab targets are placed from their local offsets on the given parent, while
 * scene targets use their own world transforms.
 */
using System.Collections.Generic;
using UnityEngine;

using RootMotion.FinalIK;
using DG.Tweening;

namespace brivatia
{
#region CharacterPoseIK
    public class IKPoseBase : MonoBehaviour
    {
        #region Variables
        [Header("Disable collision of character when using this IK?")]
        public bool disableCollisionWhenInUse = false;
        [Header("Override rotation of character when using this IK?")]
        public bool overrideRotationWhenInUse = false;

        [Header("Here we define how fast the weight turns on and off")]
        public float turnOnRate = 4.0f;  // how fast IK weight blends to 1
        public float turnOffRate = 4.0f; // how fast IK weight blends to 0
        [Header("Here we define if the player will be moved to the root position/rotation")]
        public float positionLerpRate = 1.0f;
        [Header("If we define a position/rotation lerp then we can also define a minimum distance and angle to prevent IK begin turned on when too far away")]
        public float maximumDistanceAway = 0;
        /// <summary>
        /// Degrees per second used by UpdateUserTransform to turn the user; zero or less turns
        /// rotation off.
        /// </summary>
        public float yawLerpRate = 360.0f;
        public float maximumAngleAway = 0;
        [Header("If IKPoseTargets are not under this object, explicitly list them here")]
        public List<IKPoseTarget> poseTargets;
        #endregion
        #region Public Functions
        // Helper function to get list of IK targets
        public virtual IKPoseTarget[] IKPoseTargets()
        {
            // A non-empty explicit list wins; an empty or null list falls back to the active
            // IKPoseTarget components on this object and its children.
            if (poseTargets != null && poseTargets.Count > 0)
            {
                return poseTargets.ToArray();
            }
            return GetComponentsInChildren<IKPoseTarget>();
        }
        /// <summary>
        /// Jumps the animator to a fixed normalized time and freezes it; the manual Update applies
        /// that frame at once, at the speed of 0 just set.
        /// </summary>
        public void SetAnimationFrame(Animator animator, string animationName, int layer, float normalizedTime)
        {
            if (animator != null)
            {
                animator.Play(animationName, layer, normalizedTime);
                animator.speed = 0;
                animator.Update(Time.deltaTime);
            }
        } 


        /// <summary>
        /// Passes the given position and rotation through unchanged.
        /// </summary>
        public void GetIdealCharacterRoot(Vector3 position, Quaternion rotation, out Vector3 targetPosition, out Quaternion targetRotation)
        {
            targetPosition = position;
            targetRotation = rotation;
        }

        public void UpdateUserTransform(float elapsed, Transform userTransform, Transform targetTransform)
        {
            if (positionLerpRate > 0)
            {
                Vector3 pos = targetTransform.position;
                // The user's own height is kept, so only horizontal distance is closed; with rate
                // 1 and elapsed 0.5 the user moves at most 0.5 units.
                pos.y = userTransform.position.y;
                if (pos != userTransform.position)
                {
                    userTransform.position = Vector3.MoveTowards(userTransform.position, pos, elapsed * positionLerpRate);
                }
            }
            if (yawLerpRate > 0)
            {
                Quaternion rotation = targetTransform.rotation;
                // Turns toward the target's full rotation by at most rate times elapsed degrees,
                // e.g. 90 degrees for 360 and 0.25.
                if (rotation != userTransform.rotation)
                {
                    userTransform.rotation = Quaternion.RotateTowards(userTransform.rotation, rotation, elapsed * yawLerpRate);
                }
            }
        }

        /// <summary>
        /// Empty here; the mannequin tool's live update calls it with its scene transforms, pose
        /// parent and blend weight.
        /// </summary>
        public virtual void SetDataEditor(Transform[] sceneObjects, Vector3 parentPosition, Quaternion parentRotation, FullBodyBipedIK fullBodyBipedIK, float weight)
        {
        }
        #endregion
        #region Override Functions
        // call this to preview the pose
        public virtual void SetData(BipedIKManager bipedIKManager, Vector3 parentPosition, Quaternion parentRotation, float weight = 1.0f)
        {
        }
        public virtual void FromInspectorGUI(IKPoseMannequinTool iKPoseMannequin)
        {
        }

        // create a new data element for part
        public virtual IKPoseTarget HelperAddPart(BipedIKLerp.eIKPart part)
        {
            GameObject go = new GameObject("new_part");
            IKPoseTarget poseTarget = go.AddComponent<IKPoseTarget>();
            poseTarget.part = part;
            go.transform.SetParent(this.transform, false);

            if (GlobalEditorSettings.Settings)
            {
                var settings = GlobalEditorSettings.FindIKEditorInfo(part);
                if (settings != null)
                {
                    go.transform.localPosition = settings.startPosition;
                }
            }

            return poseTarget;
        }

        // override this to remove part from data element
        public virtual void HelperRemovePart(BipedIKLerp.eIKPart part)
        {
        }

        public virtual void OnDrawDebug(Transform owner, bool selected)
        {
        }

        /// <summary>
        /// Spins every target rigidly about this object's local up axis by dy degrees, turning both
        /// its local offset and its local rotation; dy 90 moves a target at local (0,0,1) to
        /// (1,0,0).
        /// </summary>
        public void HelperRotateYaw(float dy)
        {
            var qr = Quaternion.AngleAxis(dy, Vector3.up);
            var poses = IKPoseTargets();
            for (int i = 0; i < poses.Length; ++i)
            {
                if (poses[i])
                {
                    poses[i].transform.localPosition = qr * poses[i].transform.localPosition;
                    poses[i].transform.localRotation = qr * poses[i].transform.localRotation;
                }
            }
        }
        #endregion
    }
#endregion

#region CharacterPoseIKFullBody
    public class IKPoseFullBody : IKPoseBase
    {
        #region Private Functions
        /// <summary>
        /// Curve value at weight, or weight itself, times the target's own weight: 0.5 with no
        /// curve and targetWeight 0.8 gives 0.4.
        /// </summary>
        float GetFinalWeight(IKPoseTarget item, float weight)
        {
            return (item.useAnimtionCurve ? item.animationCurve.Evaluate(weight) : weight) * item.targetWeight;
        }

        /// <summary>
        /// Places the target's local offset in the frame given by parentPosition and
        /// parentRotation, so a prefab pose can be applied anywhere; every style takes the same
        /// path.
        /// </summary>
        void CalcTransformFromPrefab(Vector3 parentPosition, Quaternion parentRotation, IKPoseTarget item, float weight, out Vector3 position, out Quaternion rotation, out float finalWeight)
        {
            finalWeight = GetFinalWeight(item, weight);
            var style = item.style;
            switch (style)
            {
                case IKPoseTarget.eStyle.PositionAndRotation:
                case IKPoseTarget.eStyle.PositionOnly:
                case IKPoseTarget.eStyle.RotationOnly_NotSupportedInBipedIKManagerYet:
                default:
                    {
                        var poseLocalPosition = item.transform.localPosition;
                        var poseLocalRotation = item.transform.localRotation;

                        // Rotate, then translate: local (0,0,1) under a parent turned 90 degrees
                        // about up at (5,0,0) lands at (6,0,0).
                        position = parentRotation * poseLocalPosition + parentPosition; 
                        rotation = parentRotation * poseLocalRotation;
                    }
                    break;
            }
        }


        /// <summary>
        /// Scene targets already carry world transforms, so no parent frame is applied.
        /// </summary>
        void CalcTransformSceneBased(IKPoseTarget item, float weight, out Vector3 position, out Quaternion rotation, out float finalWeight)
        {
            finalWeight = GetFinalWeight(item, weight);
            var style = item.style;

            switch (style)
            {
                case IKPoseTarget.eStyle.PositionAndRotation:
                case IKPoseTarget.eStyle.PositionOnly:
                case IKPoseTarget.eStyle.RotationOnly_NotSupportedInBipedIKManagerYet:
                default:
                    position = item.transform.position;
                    rotation = item.transform.rotation;
                    break;
            }
        }
        #endregion

        #region Override Functions
        public override void SetDataEditor(Transform[] sceneObjects, Vector3 parentPosition, Quaternion parentRotation, FullBodyBipedIK fullBodyBipedIK, float weight)
        {
        }
        public override void SetData(BipedIKManager bipedIKManager, Vector3 parentPosition, Quaternion parentRotation, float weight = 1.0f)
        {
            if (!bipedIKManager.IsEnabled)
            {
                return;
            }

            var poses = IKPoseTargets();
            Vector3 transformPosition;
            Quaternion transformRotation;
            float finalWeight; 

            // Prefab assets take the local-offset path and skip the active check below; scene
            // objects use world transforms and are skipped when inactive.
            bool isPrefab = gameObject.IsPrefab();

            for (int i = 0; i < poses.Length; ++i)
            {
                var item = poses[i];
                if (item == null)
                {
                    continue;
                }

                if (!isPrefab && !item.isActiveAndEnabled)
                {
                    continue;
                }

                if (isPrefab)
                {
                    CalcTransformFromPrefab(parentPosition, parentRotation, item, weight, out transformPosition, out transformRotation, out finalWeight);
                }
                else
                {
                    CalcTransformSceneBased(item, weight, out transformPosition, out transformRotation, out finalWeight);
                }

                var part = item.part;
                // PushOnUpdate sends the position computed now, plus rotation unless the style is
                // PositionOnly; PullOnLateUpdate hands over the target transform itself, so the
                // computed position and rotation go unused and the style is not consulted.
                switch (item.transformUpdateMode)
                { 
                    case IKPoseTarget.eUpdateMode.PushOnUpdate:
                        if (item.style == IKPoseTarget.eStyle.PositionOnly)
                        {
                            bipedIKManager.SetPositionalIK(part, finalWeight, transformPosition, gameObject);
                        }
                        else
                        {
                            bipedIKManager.SetPositionalRotationalIK(part, finalWeight, transformPosition, transformRotation, gameObject);
                        }
                        break;
                    case IKPoseTarget.eUpdateMode.PullOnLateUpdate:
                        bipedIKManager.SetPullTransformIK(part, finalWeight, item.transform, gameObject);
                        break;
                }
            }
        }

        public override void OnDrawDebug(Transform owner, bool selected)
        {
            // Draws only while selected, placing each target's part gizmo at the world transform
            // Utils.CalcTransform derives from the owner.
            if (!selected)
                return;
            var poses = IKPoseTargets();
            if (poses != null)
            {
                for (int i = 0; i < poses.Length; ++i)
                {
                    var pose = poses[i];
                    if (pose)
                    {
                        Utils.CalcTransform(owner, pose, out Vector3 poseWorldPosition, out Quaternion poseWorldRotation);
                        var gizmo = GlobalEditorSettings.FindIKEditorInfo(pose.part);
                        if (gizmo != null)
                        {
                            gizmo.drawing.OnDraw(poseWorldPosition, poseWorldRotation, 1, 1);
                        }
                    }
                }
            }
        }
        #endregion
    } 
#endregion
} // namespace brivatia
