/*
 * Edit-mode component holding one string, refGUID, hidden from the inspector.
 */
using UnityEngine;

namespace brivatia
{
	[ExecuteInEditMode]
	public class ProBuilderExportMesh : MonoBehaviour
	{
		[HideInInspector]
		public string refGUID = "";
	}
}
