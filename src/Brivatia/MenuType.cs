/*
 * A serializable pair linking a menu name to its MenuManager_Menu.
 */
using System;
using UnityEngine;

namespace brivatia {
    [Serializable]
    public class MenuType {
        public string _name;
        public MenuManager_Menu _menuManager;
    }
}
