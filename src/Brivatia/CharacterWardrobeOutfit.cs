/*
 * Describes one outfit for a gender and size. Its base model and avatar come from its owning
 * wardrobe, and a style key is derived from its asset name to group outfits in the editor.
 */
using UnityEngine;

namespace brivatia
{
    [CreateAssetMenu(fileName = "outfit_", menuName = "_Somerville/CharacterWardrobeOutfit")]
    public class CharacterWardrobeOutfit : ScriptableObject
    {
        public CharacterWardrobe masterWardrobe;
        public CharacterWardrobe.eGender gender;
        public CharacterWardrobe.eSize size;
        

        public Animator mainOutfitFBX;
        public RuntimeAnimatorController animatorController;


        public Animator BaseFBX => masterWardrobe.BaseFBX(gender, size);
        public Avatar BaseAvatar => masterWardrobe.BaseAvatar(gender, size);


        public string Debug_GetCharacterStyle()
        {
            // Strips gender, size, number and "outfit" tokens. Example: "outfit_female_s_casual"
            // becomes "outfit_s_casual", then "outfitcasual", then "casual".
            return this.name.Replace("_female", "").Replace("_male", "").Replace("_s_", "").Replace("_m_", "").Replace("_l_", "")
                .Replace("_01", "").Replace("_02", "").Replace("_03", "").Replace("_04", "").Replace("_05", "")
                .Replace("outfit", "");
        }

        public string UIName => $"{gender} {size}";
    }
}
