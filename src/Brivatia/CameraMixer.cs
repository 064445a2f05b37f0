/*
 * Drives the weights of a Cinemachine mixing camera from one 0–1 slider, mixMaster, every frame,
 * including in edit mode. Update passes the frame time to the virtual OnUpdate, so a subclass can
 * set mixMaster before the weights are recomputed. By default the cameras are spaced evenly along
 * 0..1 and each gets a triangular weight that peaks at its own position. When curve weights are on
 * and there is a curve for every camera, each camera's weight is read from its curve instead.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    [ExecuteInEditMode]
    public class CameraMixer : MonoBehaviour
    {
        private void Update()
        {
            OnUpdate(Time.deltaTime);
        }
        public virtual void OnUpdate(float elapsed)
        {
            SetCameraWeights();
        }

        [Range(0.0f, 1.0f)] public float mixMaster;
        public CinemachineMixingCamera mixer;

        [Header("Add a curve for each camera in the mix to say how its weight changes along the path")]
        public bool useCurveWeights;
        public AnimationCurve[] cameraWeightCurves;

        public void SetCameraWeights()
        {
            if (mixer == null)
                return;

            var numCameras = mixer.m_CameraWeights.Count;

            // Fewer than two cameras leaves the weights untouched, which also keeps the divisions
            // by numCameras - 1 below away from zero.
            if (numCameras < 2)
                    return;

            // If curves are switched off, or there are fewer curves than cameras, the even
            // triangular spacing is used.
            if (!useCurveWeights || cameraWeightCurves.Length < numCameras)
            {
                // halfRange equals the spacing between neighbouring cameras. For example, with 3
                // cameras halfRange is 0.5 and the positions are 0, 0.5 and 1, so mixMaster 0.25
                // gives weights 0.5, 0.5 and 0.
                var halfRange = (2f / ((numCameras - 1))) * 0.5f;

                int idx = 0;

                // The order of this key snapshot is what ties each camera to its slot position.
                foreach (var cam in new List<CinemachineVirtualCameraBase>(mixer.m_CameraWeights.Keys))
                {
                    float pos = (float)idx / ((numCameras - 1));
                    var weight = 0f;

                    // The interval is open, so at mixMaster exactly on a neighbour's position this
                    // camera gets 0 rather than a zero-width peak.
                    if (pos - halfRange < mixMaster && pos + halfRange > mixMaster)
                    {
                        if (mixMaster >= pos)
                            weight = 1f - ((mixMaster - pos) / halfRange);
                        else
                            weight = 1f - ((pos - mixMaster) / halfRange);
                    }

                    mixer.SetWeight(cam, weight);
                    idx++;
                }
            }
            else
            {
                // Curve i drives the camera at index i in key order, so the curve array must
                // follow the same order as the mixer's cameras.
                int idx = 0;
                foreach (var item in new List<CinemachineVirtualCameraBase>(mixer.m_CameraWeights.Keys))
                {
                    var weight = cameraWeightCurves[idx].Evaluate(mixMaster);
                    mixer.SetWeight(item, weight);
                    idx++;
                }
                idx = 0;
                foreach (var cam in new List<CinemachineVirtualCameraBase>(mixer.m_CameraWeights.Keys))
                {
                    var weight = cameraWeightCurves[idx].Evaluate(mixMaster);
                    mixer.SetWeight(cam, weight);
                    idx++;
                }
            }
        }
    }

}
