/*
 * Base component for an entry in the runtime debug script menu. The menu reads ShortDescription
 * for the row text, calls OnMenuOpen when it opens and OnSelect when the entry is picked, then
 * checks CloseMenuOnSelect. Subclasses override the empty virtual hooks.
 */
using UnityEngine;

namespace brivatia
{
    public class RuntimeDebugScriptBase : MonoBehaviour
    {

        public enum eStyle
        {
            Normal = 0,
            SubMenu = 1,
        }

        [Header("Special Menu Item?")]
        public eStyle style = eStyle.Normal;

        [Header("Text for menu UI")]
        public string shortDescription = "";

        public bool closeMenuOnSelect = false;
        public virtual string ShortDescription
        {
            get
            {
                // Sub-menu entries are tagged cyan. Other entries return plain text, which the
                // script menu then wraps in a yellow tag.
                if(style == eStyle.SubMenu)
				{
                    return UnityUtils.AddRichTextColourTag(shortDescription, Color.cyan);
				}

                return shortDescription;
            }
        }

        /// <summary>
        /// Unity's editor validation callback is forwarded to the virtual DoValidate so that
        /// subclasses can check their own fields.
        /// </summary>
        private void OnValidate()
        {
            DoValidate();
        }


        public virtual void DoValidate()
        {

        }


        public virtual void OnMenuOpen()
        {

        }

        public virtual void OnSelect()
        { }

        public bool CloseMenuOnSelect
        {
            get
            {
                return closeMenuOnSelect;
            }
        }
    }
}
