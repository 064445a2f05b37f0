using System;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// A simple volume (box, sphere or cylinder of unit size, placed and scaled by its transform)
	/// that the shaders read through the global arrays of its ShapeVolumeManager. Each kind of volume
	/// names its manager type; the volume joins that manager while enabled.
	/// </summary>
	public abstract class ShapeVolume : MonoBehaviour
	{
		/// <summary>
		/// The unit shapes, centred on the transform: a cube of side 1, a sphere of diameter 1, and a
		/// cylinder of diameter 1 and height 1 along local y. The value is what the shaders read.
		/// </summary>
		public enum eShape
		{
			Box = 0,
			Sphere = 1,
			Cylinder = 2
		}

		public eShape shape = eShape.Box;

		[Tooltip("Fraction of the volume, inward from its surface, over which its value fades out")]
		[Range(0.0f, 1.0f)]
		public float falloff;

		[Tooltip("What the shaders read inside the volume")]
		public Color value = Color.white;

		/// <summary>
		/// The ShapeVolumeManager subclass that publishes this kind of volume.
		/// </summary>
		protected abstract Type SVManagerType { get; }

		void OnEnable()
		{
			ShapeVolumeManager manager = ShapeVolumeManager.Find(SVManagerType);
			if (manager)
			{
				manager.RegisterVolume(this);
			}
		}

		void OnDisable()
		{
			ShapeVolumeManager manager = ShapeVolumeManager.Find(SVManagerType);
			if (manager)
			{
				manager.UnregisterVolume(this);
			}
		}

		/// <summary>
		/// World-space box around the volume, from the unit cube under the transform.
		/// </summary>
		public Bounds WorldBounds
		{
			get
			{
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 extents = new Vector3(
					Mathf.Abs(m.m00) + Mathf.Abs(m.m01) + Mathf.Abs(m.m02),
					Mathf.Abs(m.m10) + Mathf.Abs(m.m11) + Mathf.Abs(m.m12),
					Mathf.Abs(m.m20) + Mathf.Abs(m.m21) + Mathf.Abs(m.m22)) * 0.5f;
				return new Bounds(transform.position, extents * 2.0f);
			}
		}
	}
}
