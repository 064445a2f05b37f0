/*
 * When ToggleVisibility is called, enables or disables each renderer in renderersInObject to match
 * isVisible, setting the flag rather than flipping it.
 */
using UnityEngine;

namespace brivatia
{
    public class ToggleVisibility_DW : EntityComponent
    {
        public Renderer[] renderersInObject;
        public bool isVisible = true;

        public virtual void ToggleVisibility()
        {
            foreach (Renderer r in renderersInObject)
            {
                r.enabled = isVisible;
            }
        }
    }
}
