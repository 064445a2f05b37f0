/*
 * A single selectable menu entry. It toggles its selected and unselected objects from the flag its
 * page passes every Update. It passes input to its MenuPageItemComponent children in order,
 * stopping at the first that returns true.
 */
using UnityEngine;

public class MenuPageItem : MonoBehaviour
{
    public GameObject onSelectedEnable;
    public GameObject onNotSelectedEnable;
    private MenuPage owner;
    public MenuPage owningPage
    {
         get
        {
            return owner;
        }
    }

    public virtual void OnInitialise(MenuPage _owner)
    {
        owner = _owner;
    }

    public virtual void OnUpdate(float elapsed, bool isSelected)
    {
        // SetActive is called only when the state actually differs.
        if(onSelectedEnable && onSelectedEnable.activeSelf != isSelected)
        {
            onSelectedEnable.SetActive(isSelected);
        }

        if(onNotSelectedEnable && onNotSelectedEnable.activeSelf == isSelected)
        {
            onNotSelectedEnable.SetActive(!isSelected);
        }
    }

    public virtual void OnInput(MenuInput input)
    {
        // Looked up on every input; includes this object's own components but skips inactive ones.
        MenuPageItemComponent[] components = GetComponentsInChildren<MenuPageItemComponent>();
        foreach(MenuPageItemComponent comp in components)
        {
            if(comp.OnInput(this, input))
            {
                break;
            }
        }
    }
}
