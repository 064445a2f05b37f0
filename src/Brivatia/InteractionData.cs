using UnityEngine;

namespace brivatia
{

/// <summary>
/// Base class for the interaction data components
/// </summary>
public class InteractionData : MonoBehaviour
{
}

}
