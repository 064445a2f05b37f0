/*
 * A component with one private string field and no behaviour.
 */
using UnityEngine;

namespace brivatia
{
    public class SetNextProgress : MonoBehaviour
    {
        string ThisHasBeenDeprecated;
    }
}
