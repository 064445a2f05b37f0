/*
 * Holds a set of outfits plus base models and avatars for each gender, one per size. BaseFBX and
 * BaseAvatar pick an entry by gender and size. GetEditorData sorts outfits into style groups,
 * taking each group key from the outfit's asset name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [CreateAssetMenu(fileName = "wardrobe_", menuName = "_Somerville/CharacterWardrobe")]
    public class CharacterWardrobe : ScriptableObject
    {
        public enum eGender
        {
            Male,
            Female
        }
        public enum eSize
        {
            Small,
            Medium,
            Large
        }

        public List<CharacterWardrobeOutfit> outfits;

        public Animator[] maleFBXSML;
        public Avatar[] maleAvatarsSML;

        public Animator[] femaleFBXSML;
        public Avatar[] femaleAvatarsSML;

        /// <summary>
        /// Editor only functions to find unique styles and which index after assignment each item belongs to making editor functions easier
        /// </summary>
        List<string> editorStyles;
        List<int> editorItems;
        /// <summary>
        /// Rebuilds both lists when asked to or when they were never built. editorStyles gets each
        /// distinct style in first-seen order. editorItems gets, for each non-null outfit in turn,
        /// the index of its style. Example: styles casual, formal, casual give editorStyles
        /// [casual, formal] and editorItems [0, 1, 0]. Null outfits are skipped, so editorItems can
        /// be shorter than outfits.
        /// </summary>
        void CreateEditorData(bool refresh)
        {
            if (editorStyles == null)
                refresh = true;

            if (refresh == false)
                return;

            editorStyles = new List<string>();
            editorItems = new List<int>();

            for (int i = 0; i < outfits.Count; i++)
            {
                if (outfits[i])
                {
                    var count = outfits[i].Debug_GetCharacterStyle();
                    if (editorStyles.Contains(count) == false)
                        editorStyles.Add(count);

                    editorItems.Add(editorStyles.IndexOf(count));
                }
            }
        }
        /// <summary>
        /// Always rebuilds, so the results match the current outfits. A later call stores new lists
        /// and leaves earlier results unchanged.
        /// </summary>
        public void GetEditorData(out List<string> styles, out List<int> items)
        {
            CreateEditorData(true);

            styles = editorStyles;
            items = editorItems;
        }


        /// <summary>
        /// The size enum value is the array index (Small 0, Medium 1, Large 2), so each array needs
        /// at least three entries in that order.
        /// </summary>
        public Animator BaseFBX(eGender gender, eSize size)
        {
            if (gender == eGender.Male)
                return maleFBXSML[(int)size];
            else
                return femaleFBXSML[(int)size];
        }
        public Avatar BaseAvatar(eGender gender, eSize size)
        {
            if (gender == eGender.Male)
                return maleAvatarsSML[(int)size];
            else
                return femaleAvatarsSML[(int)size];
        }
    }
}
