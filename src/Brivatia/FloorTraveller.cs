/*
 * Keeps an object resting on the floor beneath two probe transforms and tilts it to match that
 * floor, and can also turn it to face the way it moves. Each Update, in play mode or when
 * executeInEditor is set, calls DoUpdate. DoUpdate first derives yaw from how far
 * OurPositionTransform moved since its previous call. It then casts a ray down at each probe
 * through TryGetFloorPoints. When both rays hit, the floor rotation eases toward the slope between
 * the hits and the position snaps so the first probe sits on its hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace brivatia
{
	[ExecuteInEditMode]
    public class FloorTraveller : MonoBehaviour
	{
        [Header("Set this to test in editor")]
        public bool executeInEditor;

        [Header("Add 2 probes facing into +z axis")]
        public List<Transform> floorProbes;
        public Transform optionalTarget;
        public float rayDistanceYStart = 1;
        public float maxRayDistance = 4;

        public LayerMask floorMask;
        [Header("Fix any facing issues with this offset")]
        public float addtionalYawOffset;

        [Header("Usually we add a child to handle the rotation separately from other systems")]
        public Transform OurPositionTransform;
        public Transform OurFloorRotationTransform;
        public Transform OurYawRotationTransform;

        public bool setYawFromDirectionMoving = true;
        Vector3 baseProbeDirection = Vector3.forward;

        Vector3 lastPosition = new Vector3();
        bool lastPositionValid;
        float currentYaw;
        bool currentYawValid;

        /// <summary>
        /// Exactly two probes are needed because DoUpdate builds its facing from the vector between
        /// the first and second floor hits; the yaw transform is optional and is checked
        /// separately.
        /// </summary>
        bool HasValidData
		{
			get
			{
                return OurFloorRotationTransform && OurPositionTransform && floorProbes != null && floorProbes.Count == 2;
			}
		}

        /// <summary>
        /// Missing position and floor rotation transforms fall back to this object's own transform,
        /// so only the probes and the yaw transform have to be assigned by hand.
        /// </summary>
        private void OnValidate()
        {
			if (OurPositionTransform == null)
			{
                OurPositionTransform = transform;
            }
			if (OurFloorRotationTransform == null)
			{
                OurFloorRotationTransform = transform;
            }
			if(name == "New Game Object" || string.IsNullOrEmpty(name))
			{
                name = "FloorTraveller";
			}
        }

		void Update()
        {
            if (!Application.isPlaying && !executeInEditor)
            {
                return;
            }
            DoUpdate(Time.deltaTime);
        }

        bool TryGetFloorPoints(out List<Vector3> floorPoints, out Vector3 averageNormal)
		{
            bool success = true;

            // Holds one point per probe, in probe order, so index n matches floorProbes[n] when
            // the gizmos are drawn.
            floorPoints = new List<Vector3>();
            var normals = new List<Vector3>();

            foreach (var probe in floorProbes)
			{
                var point = probe.position;
                var defaultPoint = point;
                // The ray starts rayDistanceYStart above the probe so floor slightly above it is
                // still found; with the defaults it starts 1 above the probe and reaches 3 below
                // it.
                point.y += rayDistanceYStart;

                if (Physics.Raycast(point, Vector3.down, out RaycastHit hit, maxRayDistance, floorMask.value))
				{
                    defaultPoint = hit.point;
                    normals.Add(hit.normal);
				}
				else
				{
                    // A miss still adds a point so the indices stay aligned, but the false result
                    // makes DoUpdate skip the floor step for this frame.
                    success = false;
                    defaultPoint.y = maxRayDistance;
                }
                floorPoints.Add(defaultPoint);
            }

            //calc the normal
            if (normals.Count == 1)
            {
                averageNormal = normals[0];
            }
            else if (normals.Count > 1)
            {
                // Takes the direction halfway by angle between the two hit normals.
                averageNormal = Vector3.Slerp(normals[0], normals[1], 0.5f);
            }
            else
			{
                // With no hits the normal falls back to world up.
                averageNormal = Vector3.up;
            }

            return success;
        }

        private void OnDrawGizmos()
        {
			if(!HasValidData)
			{
                return;
			}

            // The result is ignored here so that probes which miss are still drawn.
            TryGetFloorPoints(out var floorPoints, out var averageNormal);

            for (int n = 0; n < floorPoints.Count; n++)
            {
                DebugManager.DrawArrow(floorProbes[n].position, floorPoints[n], Color.red, 0, true, false);
            }

            //normal
            DebugManager.DrawArrow(OurPositionTransform.position, OurPositionTransform.position + averageNormal, Color.yellow, 0, true, false);

        }

        public void DoUpdate(float elapsed)
		{
			if(!HasValidData)
			{
                return;
			}

            if(setYawFromDirectionMoving && OurYawRotationTransform)
            {
                if(!currentYawValid)
                {
                    currentYawValid = true;
                    // Seeded from the transform's current rotation so the first movement is
                    // compared against the existing facing.
                    currentYaw = OurYawRotationTransform.eulerAngles.y;
                }

                if(lastPositionValid)
				{
                    // Only horizontal displacement counts; when there is none the stored yaw is
                    // kept but is still applied again below.
                    var dir = OurPositionTransform.position - lastPosition;
                    dir.y = 0;
                    if(dir != Vector3.zero)
                    {
                        // Measured from world +z around up, so moving toward +x gives 90 and
                        // moving toward -x gives -90.
                        var newYaw = Vector3.SignedAngle(baseProbeDirection, dir, Vector3.up);

                        //this lets us use the inverse movement if moonwalking is going on
                        
                        if (Mathf.Abs(Mathf.DeltaAngle(newYaw, currentYaw - addtionalYawOffset)) > 90.0f)
                        {
                            // Example: with currentYaw 0 and no offset, moving toward -z gives
                            // newYaw 180, which is more than 90 away, so it becomes 360 and the
                            // object keeps facing forward while backing up.
                            newYaw += 180;
                        }
                        currentYaw = (newYaw + addtionalYawOffset);
                    }

					var yawRotation = Quaternion.AngleAxis(currentYaw, Vector3.up);
					OurYawRotationTransform.rotation = yawRotation;
				}
            }

            //find the floor data at the 2 probes
            if (TryGetFloorPoints(out var floorPoints, out var averageNormal) && floorPoints.Count > 1)
			{
                // Forward runs from the first probe's hit to the second's, and up is the averaged
                // normal, so the object pitches with the slope between the probes.
                var rotationToFloor = Quaternion.LookRotation(floorPoints[1] - floorPoints[0], averageNormal);
                // Turns at most 45 degrees per second, so sudden changes in slope are blended.
                OurFloorRotationTransform.rotation = Quaternion.RotateTowards(OurFloorRotationTransform.rotation, rotationToFloor, elapsed * 45);

                //recalc the position given the probes
                OurPositionTransform.position = floorPoints[0] - (floorProbes[0].position - OurPositionTransform.position);
            }

            // Stored after the floor snap, so next frame's movement direction is measured from the
            // snapped position.
            lastPosition = OurPositionTransform.position;
            lastPositionValid = true;
        }


        public void AutoCreate()
		{
			if (floorProbes == null || floorProbes.Count == 0)
			{
                floorProbes = new List<Transform>();

                var obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
                obj.transform.SetParent(transform, false);
                obj.transform.localPosition = new Vector3(0, 0.5f, 0);


                var child = new GameObject("probeA");
                child.transform.SetParent(obj.transform, false);
                floorProbes.Add(child.transform);

                child = new GameObject("probeB");
                child.transform.SetParent(obj.transform, false);
                floorProbes.Add(child.transform);
            }

            // This runs even when probes already exist, placing the first probe 0.5 behind and the
            // second 0.5 ahead along local z and 0.5 down, which for the generated cube is its
            // bottom face.
            floorProbes[0].transform.localPosition = new Vector3(0, -0.5f, -0.5f);
            floorProbes[1].transform.localPosition = new Vector3(0, -0.5f, 0.5f);


        }
    }
}
