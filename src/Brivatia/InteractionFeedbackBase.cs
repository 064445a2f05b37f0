/*
 * Empty MonoBehaviour base shared by the interaction feedback components.
 */
using UnityEngine;

namespace brivatia
{
    public class InteractionFeedbackBase : MonoBehaviour
    {
        public InteractionFeedbackBase()
        {
        }
    }
}
