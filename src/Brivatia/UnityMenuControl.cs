/*
 * On start, asks the menu manager to set the named menu to the wanted state, skipping this when
 * the app manager is not in use or the name is empty.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    public class UnityMenuControl : MonoBehaviour
    {
        public string menu;
        public bool wanted = true;

        void Start()
        {
            if (AppManagerSomerville.IsInUse && menu.Length > 0)
            {
                AppManagerSomerville.singleton.unityMenuManager.SetMenuWanted(menu, wanted);
            }
        }
    }
}
