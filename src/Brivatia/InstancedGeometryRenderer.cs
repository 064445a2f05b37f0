/*
 * Gathers per-instance transforms into a fixed 1023-slot array and draws them with
 * Graphics.DrawMeshInstanced, either when the array fills or when RenderFinish is called.
 * Initialise must run first, since it sets the mesh, the material and an identity default matrix.
 * Slots overwritten with a full matrix are marked dirty and reset to the default after drawing.
 * The Vector4 overload only replaces the translation column, so those instances keep the default's
 * rotation and scale.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
	public class InstancedGeometryRenderer
	{
		Mesh mesh;
		Material material;
		Matrix4x4[] matrixStack = new Matrix4x4[maxBatchSize];
		bool[] dirtyList = new bool[maxBatchSize];
		int currentIndex;

		/// <summary>
		/// 1023 is the most instances one DrawMeshInstanced call accepts.
		/// </summary>
		const int maxBatchSize = 1023;

		Matrix4x4 defaultMatrix;

		public void Initialise(Mesh _mesh, Material _material)
		{
			mesh = _mesh;
			material = _material;

			Vector3 position = new Vector3(0f, 0f, 0f);
			Quaternion rotation = Quaternion.identity;
			Vector3 scale = new Vector3(1f, 1f, 1f);

			SetDefaultMatrix(Matrix4x4.TRS(position, rotation, scale));

			currentIndex = 0;
		}

		/// <summary>
		/// Overwrites every slot, so any instances queued since the last draw are lost.
		/// </summary>
		public void SetDefaultMatrix(Matrix4x4 _defaultMatrix)
		{
			defaultMatrix = _defaultMatrix;

			for (int i = 0; i < maxBatchSize; i++)
			{
				matrixStack[i] = defaultMatrix;
				dirtyList[i] = false;
			}
		}

		public void RenderFinish()
		{
			Graphics.DrawMeshInstanced(mesh, 0, material, matrixStack, currentIndex);
			for (int i = 0; i < currentIndex; i++)
			{
				if (dirtyList[i])
				{
					dirtyList[i] = false;
					matrixStack[i] = defaultMatrix;
				}
			}
			currentIndex = 0;
		}

		public void AddAndRenderIfStackFull(Vector4 position)
		{
			// Leaves the dirty flag alone because only the translation column changes.
			matrixStack[currentIndex++].SetColumn(3, position);
			CheckStackFull();
		}

		public void AddAndRenderIfStackFull(Vector3 position, Quaternion rotation, Vector3 scale)
		{
			matrixStack[currentIndex] = Matrix4x4.TRS(position, rotation, scale);
			dirtyList[currentIndex++] = true;
			CheckStackFull();
		}

		public void AddAndRenderIfStackFull(Matrix4x4 matrix, Vector4 position)
		{
			matrixStack[currentIndex] = matrix;
			matrixStack[currentIndex].SetColumn(3, position);
			dirtyList[currentIndex++] = true;
			CheckStackFull();
		}

		bool CheckStackFull(bool renderIfFull = true)
		{
			// Becomes true when the 1023rd instance is added; the batch is then drawn and reset,
			// so the next add starts at slot 0.
			if (currentIndex >= maxBatchSize)
			{
				if (renderIfFull)
				{
					RenderFinish();
					for (int i = 0; i < maxBatchSize; i++)
					{
						if (dirtyList[i])
						{
							dirtyList[i] = false;
							matrixStack[i] = defaultMatrix;
						}
					}
				}

				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
