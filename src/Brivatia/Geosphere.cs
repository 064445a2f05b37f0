/*
 * Builds a unit-sphere mesh as a shared vertex list plus a flat index list, three indices per
 * triangle. Build starts from an octahedron of six points and eight faces, then each SubDivide
 * pass splits every face into three around its centroid, which is pushed out onto the unit sphere.
 * Vertices are only ever appended. DebugDraw walks both lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class Geosphere
	{
		List<Vector3> vertices = new List<Vector3>();
		/// <summary>
		/// Triangle i occupies entries 3i, 3i+1 and 3i+2, so every count must stay a multiple of
		/// three.
		/// </summary>
		List<int> triangles = new List<int>();
    

		public bool IsReady { get; set; } = false;

		private int AddAndNormalise(Vector3 point)
		{
			// Normalising puts every stored point at distance 1 from the origin; the returned
			// index is the new point's slot.
			vertices.Add(point.normalized);
			return vertices.Count - 1;
		}

		// Each has a Triangle Index 
		private void AddTriangle(int a, int b, int c)
		{
			triangles.Add(a);
			triangles.Add(b);
			triangles.Add(c);
		}

		// maintain order as we go, slow but okay for what I'm doing
		private void RemoveTriangle(int triangleIndex)
		{
			int index = triangleIndex * 3;

			// Each RemoveAt shifts later entries left, so removing the same index three times
			// drops the whole triple.
			triangles.RemoveAt(index);
			triangles.RemoveAt(index);
			triangles.RemoveAt(index);
		}

		private void CreateInitialVertices()
		{
			vertices.Clear();
			triangles.Clear();

			int top = AddAndNormalise(new Vector3(0.0f, -1.0f, 0.0f));
        
			int topLeft = AddAndNormalise(new Vector3(-1.0f, 0.0f, -1.0f));
			int topRight = AddAndNormalise(new Vector3(1.0f, 0.0f, -1.0f));
			int bottomRight = AddAndNormalise(new Vector3(1.0f, 0.0f, 1.0f));
			int bottomLeft = AddAndNormalise(new Vector3(-1.0f, 0.0f, 1.0f));
        
			int bottom = AddAndNormalise(new Vector3(0.0f, 1.0f, 0.0f));
                    
			AddTriangle(top, topLeft, topRight);
			AddTriangle(top, topRight, bottomRight);
			AddTriangle(top, bottomRight, bottomLeft);
			AddTriangle(top, bottomLeft, topLeft);
        
			AddTriangle(topLeft, topRight, bottom);
			AddTriangle(topRight, bottomRight, bottom);
			AddTriangle(bottomRight, bottomLeft, bottom);
			AddTriangle(bottomLeft, topLeft, bottom);
		}

		// assume caller fills index count correctly
		private int AddNewCentreVertex(int triangleIndex)
		{
			int index = triangleIndex*3;
        
			int tl = triangles[index++];
			int tr = triangles[index++];
			int bl = triangles[index++];
        
			// Find new point and normalise to a distance... then return the new index
			var v = vertices[tl] + vertices[tr] + vertices[bl];
			// The centroid lies inside the sphere; AddAndNormalise then projects it back onto the
			// surface.
			v /= 3f;

			return AddAndNormalise(v);
		}

		// caller needs to delete the triangle
		private void SubDivideTriangle(int triangleIndex)
		{
			int index = triangleIndex * 3;

			int tl = triangles[index++];
			int tr = triangles[index++];
			int bl = triangles[index++];
        
			int middle = AddNewCentreVertex(triangleIndex);

			// New upper triangle
			AddTriangle(tl, tr, middle);
        
			// new left triangle
			AddTriangle(tl, middle, bl);
        
			// new right triangle
			AddTriangle(middle, tr, bl);
		}

		private void SubDivide()
		{
			// The count is taken before splitting, so the loop only visits original faces, not the
			// ones it appends. Each pass triples the count: 8, then 24, then 72.
			int originalTriangleCount = new List<int>(triangles).Count/3;

			for (int i = 0; i < originalTriangleCount; i++)
			{
				SubDivideTriangle(i);
			}

			// Originals sit at the front, so removing from the highest index down leaves lower
			// indices valid; only the new faces remain.
			for (int i = originalTriangleCount - 1; i >= 0; --i)
			{
				RemoveTriangle(i);
			}
		}

		public void Build(float radius, int subDivisions = 0)
		{
			CreateInitialVertices();
        
			for (int i = 0; i < subDivisions; i++)
			{
				SubDivide();
			}

			IsReady = true;
		}

		/// <summary>
		/// We still need the triangle list to get order correct
		/// </summary>
		public List<Vector3> GetVertices()
		{
			return vertices;
		}

		public Vector3 GetVertex(int index)
		{
			// An out-of-range index yields the zero vector rather than throwing.
			if (index < 0 || index >= vertices.Count)
			{
				return Vector3.zero;
			}

			return vertices[index];
		}

		public void DebugDraw(Vector3 centre, Color colour)
		{
			for (int i = 0; i < triangles.Count; i += 3)
			{
				int a = triangles[i];
				int b = triangles[i + 1];
				int c = triangles[i + 2];
            
				var va = vertices[a];
				var vb = vertices[b];
				var vc = vertices[c];

				// Vertices are unit length, so the wireframe is drawn with radius 1 around centre.
				va += centre;
				vb += centre;
				vc += centre;
                        
				DebugManager.DrawLine(va, vb, colour, false);
				DebugManager.DrawLine(vb, vc, colour, false);
				DebugManager.DrawLine(vc, va, colour, false);
			}
		}
	}

}
