// Stands in for the AI Navigation package's NavMeshLink (this game's scripts find it in UnityEngine.AI, as the
// package's earlier versions placed it): a component the code only switches on and off.
namespace UnityEngine.AI
{
    public class NavMeshLink : MonoBehaviour
    {
    }
}
