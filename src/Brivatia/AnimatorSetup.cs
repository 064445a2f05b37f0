/*
 * Applies per-object Animator tweaks when OnUpdateAnimator is called. It first sets each listed
 * int or float parameter. Then, if clip replacements are listed and the Animator runs an
 * AnimatorOverrideController, it assigns a copy of that controller and rewrites the copy's
 * override pairs. A clip entry matches an original clip by reference or by a case-insensitive name
 * fragment, and every matching pair gets its replacement, so one entry can change several clips
 * and a later entry overwrites an earlier one on the same clip. In the editor, OnValidate fills an
 * empty match name from the match clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace brivatia
{
    public class AnimatorSetup : MonoBehaviour
    {
        [Header("Add int/float overrides here")]
        public List<AnimatorOverride> overrides;

        [Serializable]
        public class AnimatorOverride {
            public enum eType {
                None,
                Int,
                Float
            }

            public eType type = eType.Float;
            public string parameterName;
            public float newValue;
        }

        [Header("Any animation replacements?")]
        public List<AnimationClipOverride> clipOverrides;

        [Serializable]
        public class AnimationClipOverride
        {
            public string matchName;
            public AnimationClip matchClip;

            [Space]
            public AnimationClip replacement;
        }

        void OnValidate()
        {
            for (int i = 0; i < clipOverrides.Count; i++) {
                if (clipOverrides[i].matchClip && string.IsNullOrEmpty(clipOverrides[i].matchName)) {
                    clipOverrides[i].matchName = clipOverrides[i].matchClip.name;
                }
            }
        }

        public void OnUpdateAnimator(Animator animator)
        {
            if (animator)
            {
                for (int i=0; i<overrides.Count; i++)
                {
                    AnimatorOverride o = overrides[i];
                    
                    // Entries of type None match neither branch and are skipped.
                    if (o.type == AnimatorOverride.eType.Float)
                    {
                        animator.SetFloat(o.parameterName, o.newValue);
                    }
                    else if (o.type == AnimatorOverride.eType.Int)
                    {
                        // Int values are stored as float and the cast truncates toward zero: 2.9
                        // sets 2, and -1.5 sets -1.
                        animator.SetInteger(o.parameterName, (int)o.newValue);
                    }
                }

                if (clipOverrides.Count > 0) {
                    int count = 0;

                    AnimatorOverrideController oc = animator.runtimeAnimatorController as AnimatorOverrideController;
                    // Without an override controller the clip list is ignored, and only the
                    // parameter overrides take effect.
                    if (oc)
                    {
                        // The copy is assigned to this Animator only, so the controller asset it
                        // was made from keeps its own overrides.
                        AnimatorOverrideController aoc = Instantiate(oc);
                        animator.runtimeAnimatorController = aoc;

                        var overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
                        // Fills one pair per original clip: the key is the original, and the value
                        // is its current override, or null where there is none.
                        aoc.GetOverrides(overrides);

                        for (int i = 0; i < clipOverrides.Count; i++) {
                            AnimationClipOverride clipOverride = clipOverrides[i];

                            count += ReplaceClips(clipOverrides[i], overrides);
                        }


                        aoc.ApplyOverrides(overrides);
                    }

                }
            }

        }

        bool TestClipMatches(AnimationClipOverride clipOverride, AnimationClip clip)
        {
            if (clip == null)
                return false;

            if (clipOverride.matchClip == clip)
            {
                return true;
            }
            else
            {
                // Substring test, so a match name of "run" also hits clips named "Run_Fast" or
                // "Rerun".
                if (string.IsNullOrEmpty(clipOverride.matchName) == false && clip.name.ToLower().Contains(clipOverride.matchName.ToLower()))
                {
                    return true;
                }
            }

            return false;

        }


        int ReplaceClips(AnimationClipOverride clipOverride, List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            int count = 0;
            for (int i = 0; i < overrides.Count; i++)
            {
                var kvp = overrides[i];

                if (TestClipMatches(clipOverride, kvp.Key))
                {
                    overrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(kvp.Key, clipOverride.replacement);
                    count++;
                }
            }

            return count;
        }
    }

}
