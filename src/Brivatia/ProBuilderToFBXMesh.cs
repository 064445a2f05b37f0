/*
 * Edit-mode component that only stores an integer meshID, defaulting to -1.
 */
using UnityEngine;

namespace brivatia
{
	[ExecuteInEditMode]
	public class ProBuilderToFBXMesh : MonoBehaviour
	{
	    public int meshID = -1;
	}
    
}
