using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Publishes one kind of ShapeVolume to the shaders. Each subclass names its own static instance,
	/// volume lists and global array names; every frame the instance picks the enabled volumes in view
	/// of the main camera (nearest first, at most MaxVolumes) and writes, per slot:
	/// types (the eShape value, -1 for an unused slot), data (x: falloff), values (the volume's colour)
	/// and transforms (world to the volume's unit space).
	///
	/// The first manager of a type to be enabled stays the instance. A later one enabled while it
	/// lives hands it its settings through OnInstanceReplace and stays idle until it is gone.
	/// </summary>
	public abstract class ShapeVolumeManager : MonoBehaviour
	{
		public const int MaxVolumes = 32;

		static readonly Dictionary<Type, ShapeVolumeManager> managers = new Dictionary<Type, ShapeVolumeManager>();

		protected abstract ShapeVolumeManager SVInstance { get; set; }
		protected abstract List<ShapeVolume> RegisteredVolumes { get; }
		protected abstract List<ShapeVolume> VisibleVolumes { get; set; }
		protected abstract string VolumeTypeArrayName { get; }
		protected abstract string VolumeDataArrayName { get; }
		protected abstract string VolumeValueArrayName { get; }
		protected abstract string VolumeTransformArrayName { get; }

		readonly float[] volumeTypes = new float[MaxVolumes];
		readonly Vector4[] volumeData = new Vector4[MaxVolumes];
		readonly Vector4[] volumeValues = new Vector4[MaxVolumes];
		readonly Matrix4x4[] volumeTransforms = new Matrix4x4[MaxVolumes];

		/// <summary>
		/// The live instance of the given manager type, or null.
		/// </summary>
		public static ShapeVolumeManager Find(Type managerType)
		{
			ShapeVolumeManager manager;
			if (managerType != null && managers.TryGetValue(managerType, out manager) && manager)
			{
				return manager;
			}

			return null;
		}

		protected virtual void OnEnable()
		{
			ShapeVolumeManager current = SVInstance;
			if (current && current != this)
			{
				current.OnInstanceReplace(this);
				return;
			}

			SVInstance = this;
			managers[GetType()] = this;
		}

		void OnDisable()
		{
			if (SVInstance == this)
			{
				SVInstance = null;
				managers.Remove(GetType());
				VisibleVolumes.Clear();
				Publish();
			}
		}

		/// <summary>
		/// Called on the instance when another manager of its type is enabled; the instance stays.
		/// </summary>
		protected virtual void OnInstanceReplace(ShapeVolumeManager newInstance)
		{
		}

		public void RegisterVolume(ShapeVolume volume)
		{
			if (volume && !RegisteredVolumes.Contains(volume))
			{
				RegisteredVolumes.Add(volume);
			}
		}

		public void UnregisterVolume(ShapeVolume volume)
		{
			RegisteredVolumes.Remove(volume);
		}

		void LateUpdate()
		{
			// An idle manager takes over once the instance it deferred to is gone.
			if (!SVInstance)
			{
				SVInstance = this;
				managers[GetType()] = this;
			}

			if (SVInstance != this)
			{
				return;
			}

			GatherVisibleVolumes();
			Publish();
		}

		void GatherVisibleVolumes()
		{
			List<ShapeVolume> registered = RegisteredVolumes;
			// Volumes destroyed without being disabled first compare as null.
			registered.RemoveAll(v => v == null);

			Camera camera = Camera.main;
			Plane[] frustum = camera ? GeometryUtility.CalculateFrustumPlanes(camera) : null;

			List<ShapeVolume> visible = new List<ShapeVolume>();
			for (int i = 0; i < registered.Count; i++)
			{
				ShapeVolume volume = registered[i];
				if (volume.isActiveAndEnabled && (frustum == null || GeometryUtility.TestPlanesAABB(frustum, volume.WorldBounds)))
				{
					visible.Add(volume);
				}
			}

			if (camera && visible.Count > MaxVolumes)
			{
				Vector3 eye = camera.transform.position;
				visible.Sort((a, b) => (a.transform.position - eye).sqrMagnitude.CompareTo((b.transform.position - eye).sqrMagnitude));
			}

			VisibleVolumes = visible;
		}

		void Publish()
		{
			List<ShapeVolume> visible = VisibleVolumes;
			for (int i = 0; i < MaxVolumes; i++)
			{
				if (i < visible.Count)
				{
					ShapeVolume volume = visible[i];
					volumeTypes[i] = (float)volume.shape;
					volumeData[i] = new Vector4(volume.falloff, 0.0f, 0.0f, 0.0f);
					volumeValues[i] = volume.value;
					volumeTransforms[i] = volume.transform.worldToLocalMatrix;
				}
				else
				{
					volumeTypes[i] = -1.0f;
					volumeData[i] = Vector4.zero;
					volumeValues[i] = Vector4.zero;
					volumeTransforms[i] = Matrix4x4.identity;
				}
			}

			Shader.SetGlobalFloatArray(VolumeTypeArrayName, volumeTypes);
			Shader.SetGlobalVectorArray(VolumeDataArrayName, volumeData);
			Shader.SetGlobalVectorArray(VolumeValueArrayName, volumeValues);
			Shader.SetGlobalMatrixArray(VolumeTransformArrayName, volumeTransforms);
		}
	}
}
