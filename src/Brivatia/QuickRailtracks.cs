/*
 * Empty component marked to run in edit mode, with no behaviour.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class QuickRailtracks : MonoBehaviour
    {
       
    }
}
