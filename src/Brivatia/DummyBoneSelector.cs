/*
 * Keeps an editable list of named skeleton bones found anywhere under this object, along with
 * range-limited float fields. It also runs in edit mode. On enable, an empty list is filled in
 * chosenBones order by a depth-first name search.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [SelectionBaseAttribute]
    [ExecuteInEditMode]
    public class DummyBoneSelector : MonoBehaviour
    {
        public string[] chosenBones = {"head_skel","L_leg_skel","L_knee_skel","L_foot_skel","R_leg_skel","R_knee_skel","R_foot_skel",
        "spine_1_skel",
        "spine_2_skel",
        "spine_3_skel",
        "spine_4_skel",
        "spine_5_skel",
        "L_shoulder_skel","L_arm_skel","L_elbow_skel","L_hand_skel",
        "R_shoulder_skel","R_arm_skel","R_elbow_skel","R_hand_skel"};
        public List<Transform> coolBones = new List<Transform>();

        [Range(-1f, 1f)]
        public float backBending;
        [Range(0f, 1f)]
        public float crouching, leftIndex, rightIndex, leftMiddleFinger, rightMiddleFinger,
        leftRingFinger, rightRingFinger, leftPinky, rightPinky;

        public void OnEnable() 
        {
            // The list is rebuilt only when empty, so a partly edited list survives re-enabling.
            // ResetBones clears the list to force a rebuild. A name that is not found adds a null
            // entry, which keeps indices aligned with chosenBones.
            if (coolBones != null && coolBones.Count == 0)
            {
                coolBones = new List<Transform>();
                for( int i = 0; i < chosenBones.Length; i++)
                {
                    coolBones.Add(FindDeepChild(transform, chosenBones[i]));            
                }
            }
        }

        public void ResetBones()
        {
            if (coolBones!=null)
                coolBones.Clear();
            OnEnable();
        }
        public void RemoveBone(Transform bone) { coolBones.Remove(bone); }
     
        /// <summary>
        /// Checks direct children first with Find, then recurses into each child in order. A direct
        /// child match therefore wins; otherwise the first child subtree holding a match supplies
        /// it.
        /// </summary>
        public Transform FindDeepChild(Transform aParent, string aName)
        {
            Transform result = aParent.Find(aName);
            if (result!=null)
                return result;
            foreach(Transform child in aParent)
            {
                result = FindDeepChild(child, aName);
                if (result != null)
                    return result;
            }
            return null;
        }   
    }
}
