/*
 * Samples points across the triangles of the meshes on a list of colliders and stores them with
 * their face normals for debug drawing and nearest-point lookup. DoBuild clears the stored lists,
 * then ProcessMesh takes the first submesh of each collider's object and converts its vertices to
 * world space. ProcessSurfaceTriangle then sweeps a grid of points over each triangle, and
 * CheckPoint appends each point with its normal. DrawDebug, GetPositionData and
 * FindClosestSurface_SLOW only read these lists, so they reflect the last build.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Brivatia.Foundation;
using Brivatia.MathUtils;

namespace brivatia
{
	public class SurfaceBakerVolume : MonoBehaviour
	{
		//data
		public int dataSize = 0;
		public List<Collider> colliders;

		//local version of surfacePointsFound and surfaceNormals so the bakerUsed data doesnt need to survive domain reloads
		private SurfaceBaker bakerUsed;
		/// <summary>
		/// surfaceNormals and surfacePointsFound are parallel: entry i of one belongs to entry i of
		/// the other, and DrawDebug indexes both by the same counter.
		/// </summary>
		private List<Vector3> surfaceNormals = new List<Vector3>();
		private List<Vector3> surfacePointsFound = new List<Vector3>();

		public void DrawDebug(SurfaceBaker baker)
		{
			for (int i = 0; i < surfacePointsFound.Count; i++)
			{
				// The normal's x, y and z become the line colour, and the line runs 0.1 units out
				// along the normal.
				Color color = new Color(surfaceNormals[i].x, surfaceNormals[i].y, surfaceNormals[i].z);
				DebugManager.DrawLine(surfacePointsFound[i], surfaceNormals[i] * .1f + surfacePointsFound[i], color);
			}
		}
		public void DoBuild(SurfaceBaker baker)
		{			
			bakerUsed = baker;
			surfacePointsFound.Clear();
			surfaceNormals.Clear();

			for (int i = 0; i < colliders.Count; i++)
			{
				ProcessMesh(baker, colliders[i]);
			}
		}
		Vector3 GetWorldPosition(Transform ownerTransform, Vector3[] vertices, int index)
		{
			// An out-of-range index yields the world origin, without applying the transform.
			if (index < 0 || index >= vertices.Length)
			{
				return Vector3.zero;
			}
			Vector3 output = vertices[index];
			// The full world transform is applied, so parent scale is included.
			output = ownerTransform.TransformPoint(output);
			return output;
		}

		private void ProcessMesh(SurfaceBaker baker, Collider collider)
		{
			if (!collider)
			{
				return;
			}
			Mesh mesh = null;
			// The mesh comes from the MeshFilter on the collider's object, not from the collider,
			// so colliders without one are skipped.
			MeshFilter meshFilter = collider.gameObject.GetComponent<MeshFilter>();
			if (meshFilter)
			{
				mesh = meshFilter.sharedMesh;
			}
			if (!mesh)
			{
				return;
			}

			Vector3[] vertices = mesh.vertices;
			int subMeshIndex = 0;
			mesh.GetIndices(subMeshIndex);
			int[] triangles = mesh.GetTriangles(subMeshIndex);

			int triangleIndex = 0;

			// Steps by whole triples, and the Length - 2 bound leaves out any incomplete trailing
			// triple.
			for (int i = 0; i < triangles.Length - 2; i += 3)
			{
				Vector3 a = GetWorldPosition(collider.transform, vertices, triangles[i]);
				Vector3 b = GetWorldPosition(collider.transform, vertices, triangles[i + 1]);
				Vector3 c = GetWorldPosition(collider.transform, vertices, triangles[i + 2]);
				if (baker.showDebug)
				{
					DebugManager.DrawLine(a, b, Color.yellow);
					DebugManager.DrawLine(b, c, Color.cyan);
					DebugManager.DrawLine(c, a, Color.yellow);
				}
				ProcessSurfaceTriangle(baker, a, b, c);
				triangleIndex++;				
			}
		}
		void CheckPoint(SurfaceBaker baker, Vector3 surface, Vector3 normal)
		{
			Vector3 outerTip = normal * baker.sphereRadius + surface;
			surfacePointsFound.Add(surface);
			surfaceNormals.Add(normal);
		}
		void ProcessSurfaceTriangle(SurfaceBaker baker, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 averageNormal = Vector3.Cross((b - a), (c - a));
			averageNormal.Normalize();

			Vector3 ab = (b - a);
			Vector3 ac = (c - a);

			float lengthAB = ab.magnitude;
			float lengthAC = ac.magnitude;

			// Example: longest edge 1.0 and sweepingStep 0.25 give 4 rows; the minimum of 2 keeps
			// the divisor in alphaHorz at least 1 and samples both ends.
			int horzSteps = (int)(Mathf.Max(lengthAB, lengthAC) / baker.sweepingStep);
			horzSteps = Mathf.Max(horzSteps, 2);

			//sweep lines from AB to AC
			for (int horzIdx = 0; horzIdx < horzSteps; horzIdx++)
			{
				float alphaHorz = (float)horzIdx / (horzSteps - 1);
				Vector3 leftPoint = ab * alphaHorz + a;
				// rightPoint is the offset from leftPoint to the matching point on AC, not a
				// position; at alpha 0 it is zero, so point a is added twice.
				Vector3 rightPoint = (ac * alphaHorz + a) - leftPoint;

				int vertSteps = (int)(rightPoint.magnitude / baker.sweepingStep);
				vertSteps = Mathf.Max(vertSteps, 2);

				//sweep points along from left to right edges
				for (int vertIdx = 0; vertIdx < vertSteps; vertIdx++)
				{
					float alphaVert = (float)vertIdx / (vertSteps - 1);
					Vector3 currSurfacePosition = rightPoint * alphaVert + leftPoint;

					//OK CHECK US
					CheckPoint(baker, currSurfacePosition, averageNormal);
				}
			}
		}

		//for future runtime pickups of nodes
		public void GetPositionData(int index, out Vector3 surface)
		{
			if (index >= 0 && index < surfacePointsFound.Count)
			{
				surface = surfacePointsFound[index];
			}
			else
			{
				surface = Vector3.zero;
			}
		}
		/// <summary>
		/// A linear scan over all points; it returns -1 with distance 0 when empty, and on ties it
		/// keeps the earliest index.
		/// </summary>
		public int FindClosestSurface_SLOW(Vector3 world, out float bestDistanceSq)
		{
			int bestIndex = -1;
			float bestDistSq = 0;
			for (int i = 0; i < surfacePointsFound.Count; i++)
			{
				Vector3 diff = world - surfacePointsFound[i];
				float distSq = diff.sqrMagnitude;
				if (i == 0 || distSq < bestDistSq)
				{
					bestDistSq = distSq;
					bestIndex = i;
				}
			}
			bestDistanceSq = bestDistSq;
			return bestIndex;
		}

	}
}
