using UnityEngine;
using Brivatia.Foundation;

namespace brivatia
{
	public class SurfaceHugger : MonoBehaviour
	{
		public Transform overrideTransform;
		[Header("Raycast Surface Detection")]
		public LayerMask hugSurfaceMask;
		[Header("floorDetector is an object whose forward vector is facing down and whose position is just above our floor position")]
		public Transform floorDetector;
		[Header("floor90Detector is an object whose forward vector is facing down and whose position is just above our floor position")]
		//backup to use if we missed the ground by 90 degrees
		public Transform floor90Detector;
		Vector3 floorAnchorPosition;
		[Range(0, 32)]
		public float forwardSpeed;
		[Range(-90, 90)]
		public float yawSpeed;

		//exposed in case you want to animate with a script, track some other surface except what we're following
		public Vector3 currentSurfaceNormal { get; set; }
		public Vector3 desiredSurfaceNormal { get; set; }

		float _floorDetectorMaxDistance = 1.0f;
		[Header("How fast we lerp to the latest detected normal - this smooths out abrupt slope changes")]
		public float surfaceNormalRotationSpeed = 360;
		[Header("How fast this can rotate to stay flush with the surface")]
		public float transformRotationSpeed = 90;

		Transform _mytransform => !overrideTransform ? transform : overrideTransform;
		Vector3 currentForwardDirection => _mytransform.forward;

		void Start()
		{
			//unity update disabled for driving on animations
			OnStart();
		}
		public void OnStart()
		{
			floorAnchorPosition = _mytransform.position;
			currentSurfaceNormal = Vector3.up;
			desiredSurfaceNormal = Vector3.up;
		}
		public void DisableUnityUpdate()
		{
			this.enabled = false;
		}
		void Update()
		{
			OnUpdate(Time.deltaTime);
		}
		public virtual void OnUpdate(float elapsed)
		{
#if true
			{
				_mytransform.position += elapsed * _mytransform.forward * forwardSpeed;
				_mytransform.rotation = Quaternion.AngleAxis(elapsed * yawSpeed, currentSurfaceNormal) * _mytransform.rotation;

				//1st tap - look straight down, letting us continue walking over edged surfaces instead of falling off
				{
					//query collider surface normal - directly under us so we can cancel forward velocity when walking off surfaces
					Ray ray = new Ray(floorDetector.position, floorDetector.forward);
					RaycastHit hit;
					float capsuleRadius = 0;
					bool hasHit = false;
					for (int i = 0; i < 3; ++i)
					{
						capsuleRadius = i * 0.1f;
						hasHit = capsuleRadius > 0
							? Physics.SphereCast(ray, capsuleRadius, out hit, _floorDetectorMaxDistance, hugSurfaceMask)
							: Physics.Raycast(ray, out hit, _floorDetectorMaxDistance, hugSurfaceMask);
						if (hasHit)
						{
							desiredSurfaceNormal = hit.normal;
							floorAnchorPosition = hit.point;

							if (HelperEditorSettings.ShowNavigationDebugInfo())
							{
								DebugManager.DrawSphereCast(ray.origin, ray.direction, capsuleRadius, _floorDetectorMaxDistance, Color.cyan, hit.point, hasHit);
							}
							break;
						}
					}
				}

				//average the normals of all collider surfaces around us into one local smooth normal
				LookForSurfaces(elapsed);

				//move surface normal to where we last sniffed
				currentSurfaceNormal = Vector3.RotateTowards(currentSurfaceNormal, desiredSurfaceNormal, surfaceNormalRotationSpeed * elapsed, 1000);

				//move owner's rotation to match the terrain normal          
				Quaternion wantedRotation = CalcRotation(currentForwardDirection, currentSurfaceNormal);
				float angDif = Quaternion.Angle(_mytransform.rotation, wantedRotation);
				if (angDif > 0)
				{
					float interpAlpha = (transformRotationSpeed * elapsed) / angDif;
					if (interpAlpha >= 1.0f)
					{
						_mytransform.rotation = wantedRotation;
					}
					else
					{
						_mytransform.rotation = Quaternion.Lerp(_mytransform.rotation, wantedRotation, interpAlpha);
					}
				}
				_mytransform.position = Vector3.MoveTowards(_mytransform.position, floorAnchorPosition, elapsed * forwardSpeed);
				if (HelperEditorSettings.ShowNavigationDebugInfo())
				{
					DebugManager.DrawArrow(_mytransform.position, floorAnchorPosition, Color.green);
				}
			}
#endif
		}

		Quaternion CalcRotation(Vector3 forward, Vector3 up)
		{
			forward = Vector3.Cross(Vector3.Cross(up, forward), up);
			return Quaternion.LookRotation(forward, up);
		}
		void LookForSurfaces(float elapsed)
		{
			int steps = 5;
			float angleSweep = 90;

			int numFloatingNormals = 0;
			Vector3 normalSum = Vector3.zero;

			for (int idx = 0; idx < steps; idx++)
			{
				Quaternion sweepRot = Quaternion.AngleAxis((float)idx / (steps - 1) * angleSweep, Vector3.right);
				Vector3 searchDirection = (sweepRot * Vector3.forward);
				searchDirection = _mytransform.rotation * searchDirection;
				if (DetectSurface(floorDetector.position, searchDirection, out var point, out var normal))
				{
					numFloatingNormals++;
					normalSum += normal;

					if (HelperEditorSettings.DebugShowIK)
					{
						DebugManager.DrawArrow(point, normal * 0.2f + point, Color.yellow, 0.02f);
					}
				}
			}
			// back up, in case we didn't detect anything on our middle surface sweep
			if (floor90Detector && !DetectSurface(floorDetector.position, floor90Detector.position - floorDetector.position, out var backedPoint, out var backedNormal))
			{
				// grab from a normal behind us
				if (DetectSurface(floor90Detector.position, floor90Detector.forward, out var backedUpPoint, out var backedUpNormal))
				{
					numFloatingNormals++;
					normalSum += backedUpNormal;

					if (HelperEditorSettings.DebugShowIK)
					{
						DebugManager.DrawArrow(backedUpPoint, backedUpNormal * 0.2f + backedUpPoint, Color.yellow, 0.02f);
					}
				}
			}

			if (numFloatingNormals > 0)
			{
				Vector3 pos = _mytransform.position;
				Vector3 avgPos = normalSum / numFloatingNormals;

				desiredSurfaceNormal = avgPos;
			}
		}
		bool DetectSurface(Vector3 startPosition, Vector3 direction, out Vector3 point, out Vector3 normal)
		{
			if (Physics.Raycast(new Ray(startPosition, direction), out var hit, _floorDetectorMaxDistance, hugSurfaceMask))
			{
				normal = hit.normal;
				point = hit.point;
				return true;
			}
			point = Vector3.zero;
			normal = Vector3.zero;
			return false;
		}
	}
}
