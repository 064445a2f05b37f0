using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Given that a SkinnedMeshRenderer has blendshapes and that its Animator has parameters
/// with the same names, this copies animation parameter values to their corresponding blendshape.
///
/// To use it:
///  - select SkinnedMeshRenderer, add this component
///  - if SkinnedMeshRenderer does not have Animator in any parent transforms, it will not activate
///
/// </summary>
[AddComponentMenu("brivatia/Animation/AnimatorDrivenBlendshapes")]
[RequireComponent(typeof(SkinnedMeshRenderer))]
public class AnimatorDrivenBlendshapes : MonoBehaviour
{
	// cache blendshape index -> parameter name
	private Dictionary<int, string> blendshapeMapping = new Dictionary<int, string>();

	/// <summary>
	/// Each frame, copies Animator float parameters onto blendshapes that have matching names.
	/// </summary>
	private SkinnedMeshRenderer skinnedMeshRenderer;
	private Mesh skinnedMesh;
	private Animator animator;

	private void Awake()
	{
		// get dependencies
		skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
		animator = GetComponentInParent<Animator>();
		skinnedMesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
	}

	private void Start()
	{
		if (animator != null && skinnedMesh != null)
		{
			// for each blendshape, find any parameters in Animator
			for (int i = 0; i < skinnedMesh.blendShapeCount; ++i)
			{
				// get full name, possibly "mesh.blendshape"
				string name = skinnedMesh.GetBlendShapeName(i);

				// get the substring after the last '.'
				int dot = name.LastIndexOf('.');
				// A trailing dot, or no dot at all, keeps the full name; for example "Face.smile"
				// becomes "smile".
				if (dot != -1 && dot != (name.Length - 1))
				{
					name = name.Substring(dot + 1);
				}

				// check for each parameter name, case insensitively
				foreach (var parameter in animator.parameters)
				{
					// The match ignores case, but the original parameter name is stored for
					// GetFloat.
					if (parameter.name.ToLower() == name.ToLower())
					{
						// add it to the mapping
						blendshapeMapping.Add(i, parameter.name);
						// Only the first matching parameter is used per blendshape.
						break;
					}
				}
			}
		}
	}

	private void Update()
	{
		foreach (var pair in blendshapeMapping)
		{
			// Parameters are taken to be 0..1 and are scaled to Unity's 0..100 blendshape range; a
			// matched non-float parameter is read as a float.
			float weight = animator.GetFloat(pair.Value) * 100;
			skinnedMeshRenderer.SetBlendShapeWeight(pair.Key, weight);
		}
	}
}
