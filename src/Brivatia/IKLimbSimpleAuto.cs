/*
 * Draws the two limb segments every frame with Graphics.DrawMesh, placing them between the socket,
 * knee and foot points that the inherited solver stores.
 */
using System;
using UnityEngine;

namespace brivatia
{
	public class IKLimbSimpleAuto : IKLimbSimple
	{

		[Header("IKLimbSimpleAuto")]
		public Mesh mesh;
		public Material material;
		[Range(0,10)]
		public float thickness = 0.1f;
		public float renderScale = 1f;

		#region Update - do our rendering of the limbs

		// Update is called once per frame
		void Update()
		{
			DoRender();
		}

		public virtual void DoRender()
		{
			// Without both a mesh and a material nothing is drawn, and the call simply returns.
			if (mesh == null || material == null)
				return;
			
			// Each segment is centred at its midpoint, with the mesh's up axis turned onto the
			// segment. Its Y scale is the limb length times renderScale, and X and Z take the
			// thickness.
			Vector3 position = (knee - socket) * 0.5f + socket;
			Quaternion rotation = Quaternion.FromToRotation(Vector3.up, knee - socket);
			Vector3 scale = new Vector3(thickness*renderScale, limbALength*renderScale, thickness*renderScale);
			Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, scale);
			
			Graphics.DrawMesh(mesh, matrix, material, 0);

			position = (foot - knee) * 0.5f + knee;
			rotation = Quaternion.FromToRotation(Vector3.up, foot - knee);
			scale = new Vector3(thickness*renderScale, limbBLength*renderScale, thickness*renderScale);
			matrix = Matrix4x4.TRS(position, rotation, scale);
			
			Graphics.DrawMesh(mesh, matrix, material, 0);
		}
	
		#endregion
	}
}
