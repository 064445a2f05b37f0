/*
 * Lists the transforms under this object, excluding its own, as the views to record.
 */
using Cinemachine;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace brivatia
{
    public class CameraRecorderPrefab : MonoBehaviour
    {

        public void AddView(GameObject view, string full_path)
        {
        }

        public List<Transform> GetViews()
        {
            List<Transform> view_list = new List<Transform>();
            view_list.AddRange(GetComponentsInChildren<Transform>());
            // GetComponentsInChildren returns this object's own Transform first, so index 0 is
            // removed.
            view_list.RemoveAt(0);
            return view_list;
        }
    }
}
