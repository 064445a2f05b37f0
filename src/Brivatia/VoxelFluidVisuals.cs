/*
 * Inspector settings for drawing the voxel fluid: an on/off switch, a batch size cap, several
 * scales, and a mesh with a material for each of the full, flat, pour and frozen cell looks.
 */
using UnityEngine;

namespace brivatia
{
	public class VoxelFluidVisuals : MonoBehaviour
	{
		public bool renderingEnabled = true;
		public int batchRenderMax = 1023;
		public int totalCellHeightScales = 8;
		public float renderScale = 1;
		public float fullCellScale = 1;
		public float flatCellScale = 1;
		public Vector3 pourCellScale = new Vector3(1,1,1);
		public Vector3 frozenCellScale = new Vector3(1,1,1);
		
		public Mesh fullCellMesh;
		public Material fullCellMaterial;
		
		public Mesh flatCellMesh;
		public Material flatCellMaterial;

		public Mesh pourCellMesh;
		public Material pourCellMaterial;

		public Mesh frozenCellMesh;
		public Material frozenCellMaterial;		
	}
}
