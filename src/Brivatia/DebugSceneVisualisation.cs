/*
 * Builds a scaled-down replica of the scene's box colliders, both in edit mode and in play.
 * Ticking grabCurrentScene rebuilds a fresh "Parent" object under this one and fills it with one
 * box prefab copy per BoxCollider found. Every frame the parent's uniform scale is kept at
 * scaleWanted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [ExecuteAlways]
    public class DebugSceneVisualisation : MonoBehaviour
    {
        //
        // Params
        //
        public bool grabCurrentScene;
        public GameObject parent;

        [Range(0.001f, 2f)]
        public float scaleWanted = 0.1f;


        void Update()
        {
            if (grabCurrentScene)
            {
                // Clearing the flag first makes it a one-shot trigger.
                grabCurrentScene = false;

                if (parent)
                {
                    // DestroyImmediate is used because Destroy is not allowed outside play mode.
                    DestroyImmediate(parent);
                }

                parent = new GameObject("Parent");
                parent.transform.SetParent(transform);
                parent.transform.localPosition = Vector3.zero;
                parent.transform.localRotation = Quaternion.identity;

                GlobalEditorSettings.GetSceneVisualisationData(out GameObject boxPrefab);

                List<Collider> colliders = UnityUtils.FindAllComponentsInScene<Collider>(true, false);
                for (int i = 0; i < colliders.Count; i++)
                {
                    AddCollider(colliders[i], boxPrefab);
                }
            }

            if (parent)
            {
                parent.transform.localScale = new Vector3(scaleWanted, scaleWanted, scaleWanted);
            }
        }

        void AddCollider(Collider collider, GameObject boxPrefab)
        {
            if (boxPrefab && (collider as BoxCollider))
            {
                GameObject box = Instantiate(boxPrefab, parent.transform);
                BoxCollider boxCollider = (BoxCollider)collider;
                // World-space centre, rotation and size become local values under the parent, so
                // scaleWanted 0.1 shrinks the whole layout tenfold about this object.
                box.transform.localPosition = collider.transform.TransformPoint(boxCollider.center);
                box.transform.localRotation = collider.transform.rotation;
                box.transform.localScale = Vector3.Scale(collider.transform.lossyScale, boxCollider.size);
            }
        }
    }
}
