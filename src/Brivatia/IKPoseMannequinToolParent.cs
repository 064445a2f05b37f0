/*
 * Hosts the mannequin tool under an IKToolPreviewable, pinning itself to the parent's origin and
 * passing a new parent previewable to the child tool when it changes.
 */
using UnityEngine;

namespace brivatia
{
#region CharacterPoseMannequinPrefabParent
    [ExecuteInEditMode]
    public class IKPoseMannequinToolParent : MonoBehaviour
    {
        public IKPoseMannequinTool tool;
        // Start is called before the first frame update
        void Start()
        {
            // Hides itself on first start, which also runs in edit mode.
            gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            this.transform.localPosition = Vector3.zero;
            this.transform.localRotation = Quaternion.identity;


            var toolComponent = GetComponentInChildren<IKPoseMannequinTool>(); 

            if (toolComponent)
            {
                if (transform.parent)
                {
                    var previewable = transform.parent.GetComponent<IKToolPreviewable>();
                    if (previewable)
                    { 
                        // Only a changed previewable is passed on, so the carry children are saved
                        // once per change rather than every frame.
                        if (previewable != toolComponent.iKToolPreviewable)
                        {
                            toolComponent.SetIKPreviewable(previewable);
                            return;
                        }
                    }
                } 
            }
        }

        public void FinishEditing()
        {
            // Destroying this object also destroys the child tool, whose OnDestroy restores the
            // carry children.
            GameObject.DestroyImmediate(this.gameObject);
        }
    }
#endregion

} // namespace brivatia
