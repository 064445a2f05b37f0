/*
 * When enabled, makes a list of Selectables usable only if the save manager reports a loaded save.
 * It does this either by toggling interactable or by activating and deactivating their
 * GameObjects. The check runs on each OnEnable, not continuously.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RequireSaveHelper : MonoBehaviour
{
    public List<Selectable> _selectables = new List<Selectable>();

    public RequireSaveHelperType _type;

    public enum RequireSaveHelperType { eInteractable, eEnabled }

    private void Awake()
    {

    }

    private void OnEnable ()
    {
        // The null checks short-circuit, so a missing platform manager or save manager counts as
        // no save loaded.
        bool hasSaveLoaded = AppManagerSomerville.singleton.platformManager != null && 
                             AppManagerSomerville.singleton.platformManager.GetSaveManager() != null && 
                             AppManagerSomerville.singleton.platformManager.GetSaveManager().HasSaveLoaded();
        for (int i = 0; i < _selectables.Count; ++i)
        {
            switch(_type)
            {
                case RequireSaveHelperType.eInteractable:
                    _selectables[i].interactable = hasSaveLoaded;
                    break;
                case RequireSaveHelperType.eEnabled:
                    _selectables[i].gameObject.SetActive(hasSaveLoaded);
                    break;
            }
            
        }
    }
}
