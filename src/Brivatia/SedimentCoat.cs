/*
 * Keeps a sediment-coated copy of the player's rig. On first enable it clones the rig under this
 * object, strips non-Transform components from the clone's root, doubles its scale, and gives
 * every renderer a copy of the sediment material. Each frame it copies bone positions and
 * rotations from the live rig and writes the coat's vertical band to the shader. Sediment is added
 * and removed as fractions of body height, and dissolving lerps toward the dissolved material
 * until the coat deactivates itself. instance points to the last coat enabled here.
 */
using UnityEngine;

namespace brivatia
{
    public class SedimentCoat : MonoBehaviour
    {
        public static bool isActive { get; private set; }

        [SerializeField] private GameObject walkZone;
        [SerializeField] private NamedReference rigRef;
        [SerializeField] private Material sedimentMat;
        [SerializeField] private Material dissolvedSedimentMat;
        [SerializeField] private ParticleSystem particles;

        private Transform rigRoot;
        private Transform myRoot;
        private bool initialized;
        private Transform[] targetBones;
        private Transform[] myBones;
        private Renderer[] renderers;
        private const float dissolveTime = 4;
        private float dissolveAmount;
        private bool dissolving;
        private bool manualDissolve;
        private float bottomHeight;
        private float topHeight;
        private const float johnHeight = 1.7f;
        public static SedimentCoat instance;

        private void OnEnable ()
        {
            dissolveAmount = 0;
            isActive = true;
            instance = this;

            // Re-enabling resets dissolve progress and reapplies a fresh copy of the sediment
            // material.
            if (!initialized)
                Initialize ();
            else
                SetRenderersMat (sedimentMat);
        }

        public void Initialize ()
        {
            rigRoot = rigRef.GetComponentOnInstance<Transform> ();
            targetBones = rigRoot.GetComponentsInChildren<Transform> ();
            myRoot = Instantiate (rigRoot, transform);
            myBones = myRoot.GetComponentsInChildren<Transform> ();

            // Only the clone root's components are stripped; its children keep theirs.
            foreach (var down in myRoot.GetComponents<Component> ())
            {
                if (!(down is Transform))
                    SomervilleUtils.EnsureLegalDestroy (down);
            }

            renderers = myRoot.GetComponentsInChildren<Renderer> (true);
            SetRenderersMat (sedimentMat);
            myRoot.transform.localScale = Vector3.one * 2;
            initialized = true;
        }

        private void Update ()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady || !initialized)
                return;

            transform.position = rigRoot.position;

            // This relies on both bone arrays matching index by index, since the clone is made
            // from the rig.
            for (int i = 0; i < myBones.Length; i++)
            {
                myBones[i].position = targetBones[i].position;
                myBones[i].rotation = targetBones[i].rotation;
            }

            // The coat dissolves on its own while blue charge is active with no blue target, or
            // once progress passes 0.75, so a mostly dissolved coat finishes even after the beam
            // stops.
            if (ProtoChargePower.currentBlueChargePower > 0 && !ProtoChargePower.currentBlueChargeTarget || dissolveAmount > 0.75f)
            {
                manualDissolve = true;
                Dissolve (Time.deltaTime);
            }
            else if (manualDissolve)
            {
                StopDissolving ();
                manualDissolve = false;
            }

            UpdateMaterials ();
        }

        public void AddSedimentAtHeight (float bottomHeight, float topHeight)
        {
            // When no coat is active, the new band replaces the old one; otherwise the band only
            // widens. Heights are fractions of a 1.7-unit body.
            if (topHeight > this.topHeight || !isActive)
                this.topHeight = topHeight;

            if (bottomHeight < this.bottomHeight || !isActive)
                this.bottomHeight = bottomHeight;

            walkZone.SetActive (IsSlowedDown ());
            dissolveAmount = 0;
            DissolveMaterials ();
        }

        public void RemoveSedimentAtHeight (float bottomHeight, float topHeight)
        {
            if (!isActive)
                return;

            if (topHeight < this.topHeight)
                this.topHeight = topHeight;

            if (bottomHeight > this.bottomHeight)
                this.bottomHeight = bottomHeight;

            // The coat is removed once the band narrows to 0.01 or less.
            if (this.topHeight <= this.bottomHeight + 0.01)
                RemoveCoat ();

            walkZone.SetActive (IsSlowedDown ());
        }

        private void RemoveCoat ()
        {
            isActive = false;
            gameObject.SetActive (false);
        }

        public bool IsCamouflaged ()
        {
            return topHeight > 0.9f && bottomHeight < 0.7f;
        }

        public bool IsSlowedDown ()
        {
            return bottomHeight < 0.4f;
        }

        public bool FullyCovered ()
        {
            return (topHeight - bottomHeight) > 0.8f;
        }

        public void Dissolve (float deltaTime)
        {
            // With dissolveTime 4, calls fed plain frame time dissolve the coat in 4 seconds.
            dissolveAmount += deltaTime / dissolveTime;

            if (!dissolving)
            {
                particles.Play ();
                dissolving = true;
            }

            DissolveMaterials ();

            if (dissolveAmount >= 1)
            {
                SetRenderersMat (dissolvedSedimentMat);
                StopDissolving ();
                RemoveCoat ();
            }
        }

        public void StopDissolving ()
        {
            if (dissolving)
            {
                particles.Stop ();
                dissolving = false;
            }
        }

        private void UpdateMaterials ()
        {
            float startY = rigRoot.position.y + bottomHeight * johnHeight;
            // A top of 1 or more uses a fixed height of 2. For example, bottom 0.4 and top 0.9
            // give startY at rig y + 0.68 and a height of 0.85.
            float height = topHeight >= 1 ? 2 : (topHeight - bottomHeight) * johnHeight;
            renderers[0].sharedMaterial.SetFloat ("_StartY", startY);
            renderers[0].sharedMaterial.SetFloat ("_Height", height);
        }

        private void SetRenderersMat (Material mat)
        {
            // One copy is shared by every slot of every renderer, so writes to
            // renderers[0].sharedMaterial affect the whole coat.
            Material matCopy = new Material (mat);

            foreach (var renderer in renderers)
            {
                int length = renderer.sharedMaterials.Length;
                Material[] mats = new Material[length];

                for (int i = 0; i < length; i++)
                    mats[i] = matCopy;

                renderer.sharedMaterials = mats;
            }
        }

        private void DissolveMaterials ()
        {
            renderers[0].sharedMaterial.Lerp (sedimentMat, dissolvedSedimentMat, dissolveAmount);
        }
    }
}
