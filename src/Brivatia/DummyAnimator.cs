/*
 * Poses a cloned skeleton, the dummy, by copying or blending bone local positions and rotations
 * from a set of pose hierarchies. Initialize clones the starting pose under this object and
 * collects each pose's bones in hierarchy order. Bones are matched by index, with names checked
 * per bone, so the poses and the dummy need the same hierarchy. Index, name and Transform
 * overloads all resolve to pose indices, and currentPose records the last pose fully reached.
 * Two-pose transitions swap in a start/end list through Reinitialize, and LerpTo blends from a
 * temporary snapshot of the dummy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class DummyAnimator : MonoBehaviour
    {
        public Transform dummy { get; private set; }
        /// <summary>
        /// Kept index-aligned with poses and poseBones. A name that is not present gives IndexOf
        /// -1, so callers must pass existing names.
        /// </summary>
        List<string> poseNames = new List<string>();
         
        [HeaderAttribute("Bone Hierarchy MUST be the same!")]
        [SerializeField] List<Transform> poses;
        int poseCount;
        /// <summary>
        /// One array per pose, from GetComponentsInChildren including inactive objects. Element 0
        /// is the pose root itself, and the rest follow hierarchy order.
        /// </summary>
        List<Transform[]> poseBones;
         
        Transform[] dummyBones;
        int boneCount;

        [HeaderAttribute("ID of the starting pose")]
        [SerializeField] int startingPose = 0;
        int currentPose;

        bool initialized = false;
        /// <summary>
        /// True while the pose list holds a start/end pair. HasReachedPose(Transform) clears it, so
        /// the next transition builds a fresh pair.
        /// </summary>
        bool reinitialized = false;

        /// <summary>
        /// Accumulated by LerpPoseWithElapsedTime and reset to 0 when HasReachedPose finds the
        /// target pose.
        /// </summary>
        float elapsedTime;

        public void Initialize()
        {
            if (initialized) return;

            poseCount = poses.Count;
            poseBones = new List<Transform[]>();

            for (int i = 0; i < poseCount; i++)
            {           
                poseBones.Add(poses[i].GetComponentsInChildren<Transform>(true));
                poseNames.Add(poses[i].name);
            }

            // The dummy is a clone of the starting pose parented to this object, so its bone count
            // and order match that pose.
            dummy = Instantiate(poses[startingPose], transform);
            dummyBones = dummy.GetComponentsInChildren<Transform>(true);
            boneCount = dummyBones.Length;

            dummy.gameObject.SetActive(true);

            initialized = true;
            SetPose(startingPose);
        }

        /// <summary>
        /// Replaces the pose list and pose names with the given poses, so name indices match
        /// pose indices after this runs.
        /// </summary>
        void Reinitialize(List<Transform> posesArg)
        {
            poses = posesArg;
            poseCount = poses.Count;
            poseBones = new List<Transform[]>(poseCount);
            poseNames.Clear();

            for (int i = 0; i < poseCount; i++)
            {           
                poseBones.Add(poses[i].GetComponentsInChildren<Transform>(true));
                poseNames.Add(poses[i].name);
            }

            // The dummy is not cloned again; only its bones are re-collected. The new poses must
            // therefore share its hierarchy.
            dummyBones = dummy.GetComponentsInChildren<Transform>(true);
            boneCount = dummyBones.Length;

            dummy.gameObject.SetActive(true);

            reinitialized = true;
            // startingPose indexes the new list, so with a two-entry list only 0 or 1 is valid.
            SetPose(startingPose);
        }

        public void SetPose(int poseID)
        {
            if (!initialized) Initialize();

            for (int i = 0; i < boneCount; i++)
            {
                // The root at index 0 is always copied. Other bones are copied only when names
                // agree, so a mismatched bone keeps its current transform.
                if (i==0 || dummyBones[i].name == poseBones[poseID][i].name)
                {
                    dummyBones[i].localPosition = poseBones[poseID][i].localPosition;
                    dummyBones[i].localRotation = poseBones[poseID][i].localRotation;
                }
            }
            currentPose = poseID;
        }

        public void SetPose(string poseName)
        {
            SetPose(poseNames.IndexOf(poseName));
        }

        public void SetPose(Transform pose)
        {
            SetPose(poses.IndexOf(pose));
        }

        /// <summary>
        /// Replaces the pose list with this pair unless an active pair already contains both
        /// transforms. It then snaps to startPose when finished is true and to endPose otherwise.
        /// </summary>
        public void SetPose(Transform startPose, Transform endPose, bool finished)
        {
            var poses = new List<Transform>(){startPose, endPose};

            if (!initialized) Initialize();
            if (!reinitialized || !this.poses.Contains(startPose) || !this.poses.Contains(endPose)) Reinitialize(poses);
            SetPose(this.poses.IndexOf(finished ? startPose : endPose));
        }
       
        public void LerpPose(int startPoseID, int endPoseID, float t)
        {
            if (!initialized) Initialize();

            for (int i = 0; i < boneCount; i++)
            {
                // Because && binds tighter than ||, the root is always blended, and every other
                // bone only when the dummy, start and end names all agree.
                if (i==0 ||
                    (dummyBones[i].name == poseBones[endPoseID][i].name) &&
                    (poseBones[startPoseID][i].name == poseBones[endPoseID][i].name))
                {
                    dummyBones[i].localPosition = Vector3.Lerp(poseBones[startPoseID][i].localPosition, poseBones[endPoseID][i].localPosition, t);
                    dummyBones[i].localRotation = Quaternion.Lerp(poseBones[startPoseID][i].localRotation, poseBones[endPoseID][i].localRotation, t);
                }
            }
            // currentPose changes only at the ends of the blend, so mid-blend it still names the
            // last pose reached.
            if (t >= 1)
                currentPose = endPoseID;
            else if (t <= 0)
                currentPose = startPoseID;
        }

        public void LerpPose(string startPoseName, string endPoseName, float t)
        {
            LerpPose(
                poseNames.IndexOf(startPoseName), 
                poseNames.IndexOf(endPoseName),
                t);
        }

        public void LerpPose(Transform startPose, Transform endPose, float t)
        {
            LerpPose(
                poses.IndexOf(startPose),
                poses.IndexOf(endPose),
                t);
        }

        /// <summary>
        /// Snapshots the dummy's current bones as a temporary pose at index poseBones.Count, blends
        /// from it toward poseID by t, then removes the temporary entries. Because the snapshot is
        /// retaken on every call, t is the fraction of the remaining gap: calling with 0.5 each
        /// frame halves the distance each time.
        /// </summary>
        public void LerpTo(int poseID, float t)
        {
            if (!initialized) Initialize();

            int currentPoseID = poseBones.Count;
            var poseToSave = Instantiate(dummy, transform);
            poses.Add(dummy);
            poseBones.Add(poseToSave.GetComponentsInChildren<Transform>(true));
            poseNames.Add(poseToSave.name);
            poseToSave.gameObject.SetActive(false);

            int previousPose = currentPose;
            LerpPose(currentPoseID, poseID, t);
            // A blend with t<=0 would record the temporary index as current, so the previous pose
            // is put back in that case.
            if (currentPose == currentPoseID) currentPose = previousPose;
            poses.RemoveAt(poses.Count - 1);
            poseBones.RemoveAt(currentPoseID);
            poseNames.RemoveAt(poseNames.Count - 1);
            Destroy(poseToSave.gameObject);
        }

        /// <summary>
        /// weights must be at least as long as poseIDs. The running result starts at the first
        /// pose, so weights[0] has no effect. For example, {1, 0.25} moves a quarter of the way
        /// from the first pose toward the second. currentPose is left unchanged.
        /// </summary>
        public void BlendPoses(int[] poseIDs, float[] weights)
        {
            if (!initialized) Initialize();

            for (int i = 0; i < boneCount; i++)
            {
                Vector3 lerpPos = poseBones[poseIDs[0]][i].localPosition;
                Quaternion lerpRot = poseBones[poseIDs[0]][i].localRotation;

                for (int n = 0; n < poseIDs.Length; n++)
                {  
                    // Weights feed successive slerps, so each weight is the fraction moved toward
                    // that pose from the running result, not an absolute share. The running result
                    // starts at the first pose.
                    lerpPos = Vector3.Slerp(lerpPos, poseBones[poseIDs[n]][i].localPosition, weights[n]);
                    lerpRot = Quaternion.Slerp(lerpRot, poseBones[poseIDs[n]][i].localRotation, weights[n]);
                }
                dummyBones[i].localPosition = lerpPos;
                dummyBones[i].localRotation = lerpRot;
            }
        }

        /// <summary>
        /// Meant to be called each frame. For example, with timer 2 and 1 second elapsed, t is 0.5
        /// and the dummy is halfway. Blending continues while time remains and, after that, until
        /// HasReachedPose sees the end pose. That check, which is skipped while time remains, also
        /// resets elapsedTime and the pair state.
        /// </summary>
        public void LerpPoseWithElapsedTime(Transform startPose, Transform endPose, float timer)
        {
            var poses = new List<Transform>(){startPose, endPose};

            if (!initialized) Initialize();
            if (!reinitialized) Reinitialize(poses);

            float t = elapsedTime/timer;
            if (elapsedTime < timer || !HasReachedPose(endPose))
            {
                LerpPose(this.poses.IndexOf(startPose), this.poses.IndexOf(endPose), t);
                elapsedTime += Time.deltaTime;
            }
        }

        public int GetCurrentPose()
        {
            return currentPose;
        }

        public Transform GetCurrentPoseTransform()
        {
            return poses[currentPose];
        }

        /// <summary>
        /// Compares index positions in the current pose list. When the pose is reached, it also
        /// resets the timer and pair state as a side effect.
        /// </summary>
        public bool HasReachedPose(Transform pose)
        {
            bool hasReached = poses.IndexOf(pose) == currentPose;
            if (hasReached)
            {
                elapsedTime = 0;
                reinitialized = false;
            }
            return hasReached;
        }

        public bool HasReachedPose(int poseIndex)
        {
            return currentPose == poseCount - 1;
        }
    }
}
