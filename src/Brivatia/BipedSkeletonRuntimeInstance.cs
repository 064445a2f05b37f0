/*
 * Resolves a character's bones by name at run time and serves them by eBone. OnInitialise must run
 * first: it stores the hierarchy root to search, sizes the per-bone arrays by eBone.Total, fills
 * them from definition's names, adds the Animator object, then hangs named-reference hooks and
 * dynamic-bone instances off the found bones. Before that, GetBone returns null.
 * RecordPreIKSkeletonData snapshots world transforms so GetBonePreIK can return them after IK has
 * moved the bones. The other methods derive idle positions, yaw and debug lines from the resolved
 * bones.
 */
using Brivatia;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// A script that goes onto a skeleton prefab
    /// </summary>
    public class BipedSkeletonRuntimeInstance : MonoBehaviour
    {
        /// <summary>
        /// SetUpReferences creates, under the given bone, a hook object named after the reference.
        /// </summary>
        [System.Serializable]
        public class BoneReference
        {
            public BipedSkeletonDefinition.eBone bone = BipedSkeletonDefinition.eBone.None;
            public NamedReference reference = null;
        }

        /// <summary>
        /// Must be set before OnInitialise; it supplies the names, prefix and postfix, skeleton
        /// type and idle offsets.
        /// </summary>
        public BipedSkeletonDefinition definition = null;

        /// <summary>
        /// SetUpReferences walks this list during OnInitialise, so it must not be null then;
        /// entries whose bone did not resolve are skipped.
        /// </summary>
        [Header("Add bone references required")]
        public List<BoneReference> boneReferences = null;

        /// <summary>
        /// Used only as a template: its DynamicBoneSetup components are scanned, and each listed
        /// prefab is instantiated under a new "dynamicBones" object.
        /// </summary>
        [Header("Add dynamic bones to create here")]
        public GameObject dynamicBoneSetupPrefab = null;

        /// <summary>
        /// The root under which FindAsset and the Animator search run; set by OnInitialise, and it
        /// may differ from this object.
        /// </summary>
        private Transform parent = null;
        /// <summary>
        /// Indexed by (int)eBone; a null entry is a bone that was not named, not searched or not
        /// found.
        /// </summary>
        private GameObject[] assets = null;

        /// <summary>
        /// Gates the lookup of the ground plane, IK goal and up-vector bones in ResolveAllBones.
        /// </summary>
        [Header("Skeleton has IK Joints")]
        public bool hasIKJoints = false;

        // Bone transforms recorded before any IK operations are applied to the skeleton
        private Vector3[] preIKWorldPositions = null;
        /// <summary>
        /// Only slots whose bone resolved are written; other slots keep the array defaults (zero
        /// vector, all-zero quaternion).
        /// </summary>
        private Quaternion[] preIKWorldRotations = null;

        private bool isReady = false;
        public bool IsReady { get => isReady; }

        /// <summary>
        /// IsReady turns true at the start of this call, so code run during it, such as the hooks'
        /// Awake in SetUpReferences, already sees it true. Calling it again rebuilds the arrays and
        /// creates another set of hooks and dynamic bones.
        /// </summary>
        public void OnInitialise(Transform _parent)
        {
            isReady = true;

            parent = _parent;

            int BoneCount = (int)BipedSkeletonDefinition.eBone.Total;
            assets = new GameObject[BoneCount];

            preIKWorldPositions = new Vector3[BoneCount];
            preIKWorldRotations = new Quaternion[BoneCount];

            // Clear array
            for (int boneId = 0; boneId < BoneCount; ++boneId)
            {
                assets[boneId] = null;
            }

            ResolveAllBones();

            // This slot is filled by component rather than by name: it takes the first Animator on
            // parent or its children.
            var animator = parent.GetComponentInChildren<Animator>();
            if (animator)
            {
                assets[(int)BipedSkeletonDefinition.eBone.ObjectWithAnimatorComponent] = animator.gameObject;
            }

            // SetUpReferences reads the bones resolved above. SetUpDynamicBones does its own name
            // lookups but relies on parent being set.
            SetUpReferences();
            SetUpDynamicBones();
        }

        /// <summary>
        /// Bones outside the quadruped and IK groups are searched whatever the skeleton type; a
        /// missing one just leaves its slot null.
        /// </summary>
        private void ResolveAllBones()
        {
            SetUpBone(BipedSkeletonDefinition.eBone.Hips, definition.hips);
            SetUpBone(BipedSkeletonDefinition.eBone.Root, definition.root);

            SetUpBone(BipedSkeletonDefinition.eBone.LeftUpperLeg, definition.leftUpperLeg);
            SetUpBone(BipedSkeletonDefinition.eBone.LeftLowerLeg, definition.leftLowerLeg);
            SetUpBone(BipedSkeletonDefinition.eBone.LeftFoot, definition.leftFoot);
            SetUpBone(BipedSkeletonDefinition.eBone.LeftBallOfFoot, definition.leftBallOfFoot);

            SetUpBone(BipedSkeletonDefinition.eBone.RightUpperLeg, definition.rightUpperLeg);
            SetUpBone(BipedSkeletonDefinition.eBone.RightLowerLeg, definition.rightLowerLeg);
            SetUpBone(BipedSkeletonDefinition.eBone.RightFoot, definition.rightFoot);
            SetUpBone(BipedSkeletonDefinition.eBone.RightBallOfFoot, definition.rightBallOfFoot);

            SetUpBone(BipedSkeletonDefinition.eBone.LeftShoulder, definition.leftShoulder);
            SetUpBone(BipedSkeletonDefinition.eBone.LeftUpperArm, definition.leftUpperArm);
            SetUpBone(BipedSkeletonDefinition.eBone.LeftForeArm, definition.leftForeArm);
            SetUpBone(BipedSkeletonDefinition.eBone.LeftHand, definition.leftHand);

            SetUpBone(BipedSkeletonDefinition.eBone.RightShoulder, definition.rightShoulder);
            SetUpBone(BipedSkeletonDefinition.eBone.RightUpperArm, definition.rightUpperArm);
            SetUpBone(BipedSkeletonDefinition.eBone.RightForeArm, definition.rightForeArm);
            SetUpBone(BipedSkeletonDefinition.eBone.RightHand, definition.rightHand);
            SetUpBone(BipedSkeletonDefinition.eBone.RightHandProp, definition.rightHandProp);
            SetUpBone(BipedSkeletonDefinition.eBone.LeftHandProp, definition.leftHandProp);

            SetUpBone(BipedSkeletonDefinition.eBone.Neck, definition.neck);
            SetUpBone(BipedSkeletonDefinition.eBone.Head, definition.head);

            SetUpBone(BipedSkeletonDefinition.eBone.Spine1, definition.spine1);
            SetUpBone(BipedSkeletonDefinition.eBone.Spine2, definition.spine2);
            SetUpBone(BipedSkeletonDefinition.eBone.Spine3, definition.spine3);
            SetUpBone(BipedSkeletonDefinition.eBone.Spine4, definition.spine4);

            SetUpBone(BipedSkeletonDefinition.eBone.Attach, definition.attach, false);

            SetUpBone(BipedSkeletonDefinition.eBone.MBackProp, definition.MBackProp, false);

            // Quad extended:
            SetUpBone(BipedSkeletonDefinition.eBone.Jaw, definition.jaw, false);
            SetUpBone(BipedSkeletonDefinition.eBone.Neck1, definition.neck1, false);
            SetUpBone(BipedSkeletonDefinition.eBone.Neck2, definition.neck2, false);
            SetUpBone(BipedSkeletonDefinition.eBone.Nose, definition.nose, false);
            SetUpBone(BipedSkeletonDefinition.eBone.LHipProp, definition.LHipProp, false);

            // For a biped these three slots are not searched and stay null from the clearing loop.
            if (definition.skeletonType == BipedSkeletonDefinition.eSkeletonType.Quadruped)
            {
                SetUpBone(BipedSkeletonDefinition.eBone.Neck3, definition.neck3, false);
                SetUpBone(BipedSkeletonDefinition.eBone.Neck4, definition.neck4, false);

                SetUpBone(BipedSkeletonDefinition.eBone.Spine6, definition.spine6, false);
            }

            SetUpBone(BipedSkeletonDefinition.eBone.Shield, definition.shield);

            // Without IK joints these slots stay null, so GetBone returns null for them.
            if (hasIKJoints)
            {
                SetUpBone(BipedSkeletonDefinition.eBone.GroundPlane, definition.groundPlane);

                SetUpBone(BipedSkeletonDefinition.eBone.LeftHandIK, definition.leftHandIK, true);
                SetUpBone(BipedSkeletonDefinition.eBone.LeftElbowUpVector, definition.leftElbowUpVector);
                SetUpBone(BipedSkeletonDefinition.eBone.LeftFootIK, definition.leftFootIK);
                SetUpBone(BipedSkeletonDefinition.eBone.LeftKneeUpVector, definition.leftKneeUpVector);

                SetUpBone(BipedSkeletonDefinition.eBone.RightFootIK, definition.rightFootIK);
                SetUpBone(BipedSkeletonDefinition.eBone.RightKneeUpVector, definition.rightKneeUpVector);
                SetUpBone(BipedSkeletonDefinition.eBone.RightHandIK, definition.rightHandIK);
                SetUpBone(BipedSkeletonDefinition.eBone.RightElbowUpVector, definition.rightElbowUpVector);
            }
        }

        /// <summary>
        /// Needs the arrays allocated by OnInitialise. Values persist until the next call, so
        /// GetBonePreIK returns the pose from the most recent call; unresolved bones are skipped.
        /// </summary>
        public void RecordPreIKSkeletonData()
        {
            int BoneCount = (int)BipedSkeletonDefinition.eBone.Total;

            for (int boneId = 0; boneId < BoneCount; ++boneId)
            {
                var assetBase = GetBone((BipedSkeletonDefinition.eBone)boneId);
                if (assetBase)
                {
                    preIKWorldPositions[boneId] = assetBase.transform.position;
                    preIKWorldRotations[boneId] = assetBase.transform.rotation;
                }
            }
        }

        /// <summary>
        /// A null or empty basename skips the search and clears the slot; otherwise the slot takes
        /// FindAsset's result, which may be null.
        /// </summary>
        private void SetUpBone(BipedSkeletonDefinition.eBone bone, string basename, bool showErrorWhenMissing = true)
        {
            assets[(int)bone] = string.IsNullOrEmpty(basename) ? null : FindAsset(basename, showErrorWhenMissing);
        }

        /// <summary>
        /// Makes up to two passes over every transform under parent, parent included: first for the
        /// full prefixed and postfixed name, then without the postfix. The first exact,
        /// case-sensitive match in hierarchy order wins, so a postfixed match anywhere beats an
        /// unpostfixed one.
        /// </summary>
        private GameObject FindAsset(string basename, bool showError = true)
        {
            // Lookup via full name; or without use of custom naming...
            const int TestCount = 2;
            for (int post = 0; post < TestCount; ++post)
            {
                string name = "";
                switch (post)
                {
                    case 0:
                        name = string.Format("{0}{1}{2}", definition.prefix, basename, definition.postfix);
                        break;
                    case 1:
                        name = string.Format("{0}{1}", definition.prefix, basename);
                        break;
                }

                foreach (var t in parent.GetComponentsInChildren<Transform>())
                {
                    if (t.name.Equals(name))
                    {
                        return t.gameObject;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null before OnInitialise; after it, the value is used directly as an index, so
        /// it must lie below Total.
        /// </summary>
        public GameObject GetBone(BipedSkeletonDefinition.eBone bone, bool postMissingWarning = false)
        {
            if (assets == null || assets.Length == 0)
            {
                return null;
            }

            return assets[(int)bone];
        }

        /// <summary>
        /// Returns true and writes the recorded pose only when the bone resolved. Otherwise the ref
        /// arguments are left untouched and it returns false. If RecordPreIKSkeletonData never ran,
        /// the array defaults are returned.
        /// </summary>
        public bool GetBonePreIK(BipedSkeletonDefinition.eBone bone, ref Vector3 worldPosition, ref Quaternion worldRotation)
        {
            int boneId = (int)bone;
            if (assets[boneId])
            {
                worldPosition = preIKWorldPositions[boneId];
                worldRotation = preIKWorldRotations[boneId];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Position-only form of the overload above, with the same rules.
        /// </summary>
        public bool GetBonePreIK(BipedSkeletonDefinition.eBone bone, ref Vector3 worldPosition)
        {
            int boneId = (int)bone;
            if (assets[boneId])
            {
                worldPosition = preIKWorldPositions[boneId];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Yaw is the world Euler Y angle in degrees, in 0 to 360, ignoring pitch and roll. When
        /// the bone is missing, yaw is left as passed and false is returned.
        /// </summary>
        public bool GetFlatYawRotationFromBone(BipedSkeletonDefinition.eBone bone, ref float yaw, bool postMissingWarning = false )
        {
            var boneObject = GetBone(bone, postMissingWarning);
            if (boneObject)
            {
                yaw = boneObject.transform.eulerAngles.y;
            }
            return boneObject != null;
        }

        /// <summary>
        /// For each entry with a resolved bone, creates a child at the bone's origin with a
        /// NamedReferenceInstance naming and holding the reference.
        /// </summary>
        private void SetUpReferences()
        {
            foreach (var boneRef in boneReferences)
            {
                var asset = GetBone(boneRef.bone);
                if (asset)
                {
                    // Create a hook onto this bone that has a name of the reference, and a reference.
                    var child = new GameObject();
                    child.transform.SetParent(asset.transform);
                    child.transform.localPosition = Vector3.zero;
                    child.transform.localRotation = Quaternion.identity;
                    // Kept inactive while the component is added and filled, so its Awake runs
                    // only once namedReference is assigned.
                    child.SetActive(false);

                    var namedRef = child.AddComponent<NamedReferenceInstance>();
                    if (namedRef)
                    {
                        child.name = string.Format("{0}", boneRef.reference.name);
                        namedRef.namedReference = boneRef.reference;
                        child.SetActive(true); // Will call sleeping/awake
                    }
                }
            }
        }

        /// <summary>
        /// Returns with nothing created when there is no prefab or it has no DynamicBoneSetup.
        /// Otherwise it creates one "dynamicBones" container under this object, not under parent.
        /// Each setup with a prefab whose root bone is found gets an instance in that container,
        /// rooted at the found transform.
        /// </summary>
        private void SetUpDynamicBones()
        {
            if (dynamicBoneSetupPrefab == null)
            {
                return;
            }

            var assetDynamicBoneSetup = dynamicBoneSetupPrefab.GetComponentsInChildren<DynamicBoneSetup>();
            if (assetDynamicBoneSetup.Length == 0)
            {
                return;
            }

            // This local hides the parent field only inside this method; FindAsset still searches
            // the field's hierarchy.
            var parent = new GameObject();
            parent.transform.SetParent(this.gameObject.transform);
            parent.transform.localPosition = Vector3.zero;
            parent.transform.localRotation = Quaternion.identity;
            parent.name = "dynamicBones";

            foreach (var dynamicBone in assetDynamicBoneSetup)
            {
                if (dynamicBone.prefab == null)
                {
                    continue;
                }

                // The lookup is by name, not through an eBone slot, so any bone in the hierarchy
                // can root a chain; prefix and postfix still apply.
                var asset = FindAsset(dynamicBone.rootBoneName, true);
                if (asset)
                {
                    var dynamicBoneAsset = Instantiate(dynamicBone.prefab, parent.transform);
                    dynamicBoneAsset.name = string.Format("dyanmicBone_{0}", dynamicBone.rootBoneName);
                    dynamicBoneAsset.m_Root = asset.transform;
                }
            }
        }

        /// <summary>
        /// Maps the bone's idle offset from the base frame into world space. E.g. base (1,0,0),
        /// rotation 90° about Y and offset (0,0,1) give (1,0,0)+(1,0,0) = (2,0,0). A bone with no
        /// entry returns basePosition unchanged.
        /// </summary>
        public Vector3 GetIdlePositionOfBone(Vector3 basePosition, Quaternion baseRotation, BipedSkeletonDefinition.eBone bone)
        {
            int boneId = (int)bone;
            if (boneId < definition.offsetsAtIdle.Length)
            {
                basePosition += baseRotation * definition.offsetsAtIdle[boneId];
            }

            return basePosition;
        }

        /// <summary>
        /// Draws only when both ends resolved, so a missing bone just drops its segment.
        /// </summary>
        private void DebugDrawLimb(BipedSkeletonDefinition.eBone boneA, BipedSkeletonDefinition.eBone boneB, Color colour)
        {
            var aObject = GetBone(boneA);
            if (aObject)
            {
                var bObject = GetBone(boneB);
                if (bObject)
                {
                    DebugManager.DrawArrow(aObject.transform.position, bObject.transform.position, colour, 0.01f, false, false);
                }
            }
        }

        /// <summary>
        /// Only BipedHumanoid skeletons draw: hips to each foot, hips up the spine to the head,
        /// Spine3 out to each hand, and Root to Attach.
        /// </summary>
        public void DebugDrawSkeleton(Color colour)
        {
            if (definition.skeletonType == BipedSkeletonDefinition.eSkeletonType.BipedHumanoid)
            {
                DebugDrawLimb(BipedSkeletonDefinition.eBone.Hips, BipedSkeletonDefinition.eBone.LeftUpperLeg, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.LeftUpperLeg, BipedSkeletonDefinition.eBone.LeftLowerLeg, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.LeftLowerLeg, BipedSkeletonDefinition.eBone.LeftFoot, colour);

                DebugDrawLimb(BipedSkeletonDefinition.eBone.Hips, BipedSkeletonDefinition.eBone.RightUpperLeg, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.RightUpperLeg, BipedSkeletonDefinition.eBone.RightLowerLeg, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.RightLowerLeg, BipedSkeletonDefinition.eBone.RightFoot, colour);

                DebugDrawLimb(BipedSkeletonDefinition.eBone.Hips, BipedSkeletonDefinition.eBone.Spine1, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.Spine1, BipedSkeletonDefinition.eBone.Spine2, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.Spine2, BipedSkeletonDefinition.eBone.Spine3, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.Spine3, BipedSkeletonDefinition.eBone.Neck, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.Neck, BipedSkeletonDefinition.eBone.Head, colour);

                DebugDrawLimb(BipedSkeletonDefinition.eBone.Spine3, BipedSkeletonDefinition.eBone.RightShoulder, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.RightShoulder, BipedSkeletonDefinition.eBone.RightUpperArm, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.RightUpperArm, BipedSkeletonDefinition.eBone.RightForeArm, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.RightForeArm, BipedSkeletonDefinition.eBone.RightHand, colour);

                DebugDrawLimb(BipedSkeletonDefinition.eBone.Spine3, BipedSkeletonDefinition.eBone.LeftShoulder, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.LeftShoulder, BipedSkeletonDefinition.eBone.LeftUpperArm, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.LeftUpperArm, BipedSkeletonDefinition.eBone.LeftForeArm, colour);
                DebugDrawLimb(BipedSkeletonDefinition.eBone.LeftForeArm, BipedSkeletonDefinition.eBone.LeftHand, colour);

                DebugDrawLimb(BipedSkeletonDefinition.eBone.Root, BipedSkeletonDefinition.eBone.Attach, colour);
            }
        }
    }
}
