using UnityEngine;

namespace brivatia
{
    public class LockPos : MonoBehaviour {
        public bool locked = true;
        public bool visibleDuringGameplay = false;
        public bool lockPosToZero = true;

        // Use this for initialization
        void Start()
        {
            // hack - sometimes we want to place a tile in a village for editing but we don't want to have it's visuals carried forward
            // (otherwise you get two visuals - the editable one and the final one for the level)
            // for now I just destroy it - need to do better in designer to tell us which things are support for final level and which are purely for editing
            if (!visibleDuringGameplay)
            {
                SomervilleUtils.EnsureLegalDestroy( gameObject, false );    
            }
        }
    }
}
