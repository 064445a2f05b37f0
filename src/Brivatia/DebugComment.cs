using UnityEngine;

namespace brivatia
{	
	/// <summary>
	/// A simple class to allow displaying multiple lines of comments in the editor
	/// </summary>
	public class DebugComment : MonoBehaviour
	{
		/// <summary>
		/// Shows eight lines of text in the Inspector.
		/// </summary>
		[Multiline(8)]
		public string text;
	}
}
