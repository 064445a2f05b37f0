/*
 * Scene component holding a list of dialogue sequence assets.
 */
using Brivatia.Foundation;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class DialogueSequenceCollection : MonoBehaviour
	{

		public List<DialogueSequence> sequences;
	}
}
