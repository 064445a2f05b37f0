/*
 * Lists RuntimeDebugScriptBase components as menu rows and runs the chosen one. The constructor
 * copies the list and calls OnMenuOpen on each script before reading its ShortDescription. It
 * passes the yellow-tagged texts to SetOptions, so menu row k maps to scriptItems[k-1]. After a
 * script runs, its row text is refreshed and the menu closes if the script asks for it.
 */
using Brivatia;
using System.Collections.Generic;
using UnityEngine;


namespace brivatia
{
    public class RuntimeDebugListMenuRunScript : RuntimeDebugListMenu
    {
        List<RuntimeDebugScriptBase> scriptItems = new List<RuntimeDebugScriptBase>();

        public RuntimeDebugListMenuRunScript(List<RuntimeDebugScriptBase> _items)
        {
            scriptItems.Clear();
            scriptItems.AddRange(_items);

            List<string> l = new List<string>();

            for (int i = 0; i < scriptItems.Count; i++)
            {
                scriptItems[i].OnMenuOpen();

                // format the item text
                string an = string.Format("{0}"
                    , UnityUtils.AddRichTextColourTag(scriptItems[i].ShortDescription, Color.yellow));
                l.Add(an);
            }

            SetOptions("Debug Menu Scripts", l.ToArray(), "Cancel");
        }

        void UpdateTextContent()
        {
            if (items != null)
            {
                int offset = 1; // title at start
                for (int i = 0; i < scriptItems.Count; i++)
                {
                    // Rewrites row titles from ShortDescription, which is virtual and can return
                    // different text after a script's OnSelect.
                    items[i + offset].title = scriptItems[i].ShortDescription;
                }
            }
        }

        public override void OnSelect()
        {
            base.OnSelect();

            int index = currentItemIndex - 1;
            // The cancel row gives index == scriptItems.Count, which falls to the else branch and
            // closes the menu.
            if (index >= 0 && index < scriptItems.Count)
            {
                var selectedItem = scriptItems[index];
                selectedItem.OnSelect();

                UpdateTextContent();

                if (selectedItem.CloseMenuOnSelect)
                {
                    OnExit();
                }
                DebugManager.PostMessage($"{selectedItem.ShortDescription}");
            }
            else
            {
                this.OnExit();
            }
        }
    }
}
