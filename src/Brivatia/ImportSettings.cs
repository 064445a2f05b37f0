/*
 * Component with a single serialized patterns string and no behaviour.
 */
using UnityEngine;

namespace brivatia
{
    public class ImportSettings : MonoBehaviour
    {
        public string patterns;
    }
}
