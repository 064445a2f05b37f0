/*
 * Swaps materials on one skinned mesh renderer under the player entity once the game and main
 * player are ready. Update first captures the renderer and a copy of its materials array as the
 * restore point. The public methods then overwrite one slot or every slot with mat and write the
 * array back, while the muddy flag picks between mat and the saved material for the chosen slot.
 * The public methods need that first capture, because the renderer and array are null until it
 * happens.
 */
using UnityEngine;

namespace brivatia {
    public class ChangeJohnsMaterial : MonoBehaviour
    {
        public Material mat;
        public bool changeOnEnable = false;
        public string bodyGeoName = "body_geo";
        public int waitTime = 1;

        public int rendererIndex = 1;
        public int materialIndex = 1; 

        SkinnedMeshRenderer johnBodyRenderer;

        Material[] mats;

        Material[] originalMats;
        Material originalMat;

        bool initialized = false;
        bool muddy = false;
        bool shouldSetMat = false;

        /// <summary>
        /// Only queues the change; Update applies it once initialization has happened, so enabling
        /// this before the player exists still takes effect later.
        /// </summary>
        void OnEnable() {
            if(changeOnEnable) {
                shouldSetMat = true;
            }
        }
        
        private void Update() {
            // Runs a single time; the materials captured here become the originals that ResetMats
            // and the muddy methods restore.
            if (AppManagerSomerville.IsGameAndMainPlayerReady && !initialized) {
                InitializeJohn();
                InitializeOriginalMats();

                initialized = true;
            }

            if(shouldSetMat && initialized) {
                // Re-reads the renderer and its materials before applying, so the change lands on
                // the player's current renderer.
                InitializeJohn();
                SetMat();
                shouldSetMat = false;
            }
        }

        private void InitializeJohn() {
            var player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().gameObject;
            var johnRenderers = player.GetComponentsInChildren<SkinnedMeshRenderer>();
            // GetComponentsInChildren includes the player root; with rendererIndex 1 this is the
            // second SkinnedMeshRenderer found, and fewer renderers throws.
            johnBodyRenderer = johnRenderers[rendererIndex];
            mats = johnBodyRenderer.materials;
        }

        private void InitializeOriginalMats() {
            originalMats = (Material[])mats.Clone();
            originalMat = mats[materialIndex];
        }

        void SetMat() {
            mats[materialIndex] = mat;
            // The materials getter returns a copy, so edits to mats show only after this
            // assignment.
            johnBodyRenderer.materials = mats;
        }

        void SetMat(int index) {
            mats[index] = mat;
            johnBodyRenderer.materials = mats;
        }

        void SetAllMats() {
            for(int i = 0; i < mats.Length; i++) {
                mats[i] = mat;
            }

            johnBodyRenderer.materials = mats;
        }

        void SetMatBasedOnMuddiness() {
            mats[materialIndex] = muddy ? mat : originalMat;
            johnBodyRenderer.materials = mats;
        }

        public void ToggleMuddyTrousers() {
            muddy = !muddy;
            mats[materialIndex] = muddy ? mat : originalMat;
            johnBodyRenderer.materials = mats;
        }

        public void GetTrousersMuddy() {
            muddy = true;

            SetMatBasedOnMuddiness();
        }

        public void WashMudOffTrousers() {
            muddy = false;

            SetMatBasedOnMuddiness();
        }

        public void DisguiseJohnAsKyle() {
            SetMat();
        }

        public void CoverJohnInSediment() {
            SetAllMats();
        }

        public void ResetMats() {
            // Reset restores a copy of the saved array into mats and clears muddy, so a later
            // per-slot change starts from the original materials.
            mats = (Material[])originalMats.Clone();
            muddy = false;
            johnBodyRenderer.materials = mats;
        }
    }
}
